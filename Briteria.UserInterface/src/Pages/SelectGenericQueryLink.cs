/*
 * Lets the user pick one row from the results of a generic database query and returns that row to
 * the calling activity. OnCreate reads the query, column list, output pattern and scheduled id
 * from the intent extras, then runs the query through ActivityDbRepo. The rows are shown through
 * the nested GenericQueryAdapter, whose position 0 is a header row with column titles built by
 * GenericQueryAdapterParameter. The search button filters the full result set in memory and hands
 * the adapter a new parameter object. Tapping a row formats its values with ReplaceDataInPattern
 * and finishes with an Ok result carrying the row's first value and the formatted text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Briteria.Common;
using Briteria.Storage.Repositories;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Utils;

namespace Briteria.UserInterface.Pages
{
    [Activity (Label = "Select Subject Of New Activity", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]
	class SelectGenericQueryLink : UActivity, View.IOnTouchListener
	{
		int _selectedItemId = -1;
		UGen_Search _searchLayoutView;
		GenericQueryAdapter _adapter;
		string _queryParam;
		string _columnParam;
		string _outputParam;
		int _scheduledId;
		List<GenericData> _data;
		/// <summary>
		/// Hides the soft keyboard and consumes the touch when the touched view is not an EditText.
		/// Touches on an EditText return false, so it still gets focus and typing. The check
		/// compares exact runtime types, so a subclass of EditText is handled like any other view.
		/// </summary>
		bool View.IOnTouchListener.OnTouch (View v, MotionEvent e)
		{
			if (v.GetType () != typeof(EditText)) {				
				InputMethodManager mgr = (InputMethodManager)this.GetSystemService (Context.InputMethodService);
				mgr.HideSoftInputFromWindow (this.CurrentFocus.WindowToken, 0);
				return true;
			}
			else {
				return false;
			}
		}

		protected override int TopLayoutResourceId ()
		{
			return Resource.Id.outerLayout;
		}

		public override void OnBack (string previousPage = null)
		{
			Intent prevIntent = new Intent ();

			// Sends back the page given, or else the one this activity was started with, plus a
			// right-to-left transition.
			prevIntent.PutExtra ("PreviousPage", previousPage ?? this.Intent.GetStringExtra ("PreviousPage"));
			prevIntent.PutExtra ("Transition", (int)RRConstants.Transition.RightToLeft);
			SetResult (Result.Canceled, prevIntent);
			Finish ();
		}

		protected override void OnResume ()
		{
			base.OnResume ();
            AppServices.Broadcast.UpdateReceiverContext (this);
			RefreshNetworkStatus ();
		}

		protected override void OnCreate (Bundle bundle)
		{

			((UnhandledExceptionApplication)Application).CurrentActivity = this;
			base.OnCreate (bundle);
			SetContentView (Resource.Layout.Generic_SelectSubjectOfActivity);
			Init (this.Intent.GetStringArrayListExtra ("SelectSubject_Path").ToList ());

			Window.SetSoftInputMode (SoftInput.StateAlwaysHidden);
			RequestedOrientation = ScreenOrientation.Portrait;

			string previousPage = this.Intent.GetStringExtra ("PreviousPage");
            _queryParam = this.Intent.GetStringExtra ("LinkedTo_Query");
			_columnParam = this.Intent.GetStringExtra ("LinkedTo_Columns");
			_outputParam = this.Intent.GetStringExtra ("LinkedTo_OutputFormat");
			// Defaults to -1 when the caller passes no scheduled id.
			_scheduledId = this.Intent.GetIntExtra ("LinkedTo_ScheduledId", -1);

			_searchLayoutView = new UGen_Search (this);
			_searchLayoutView.Init (FindViewById<LinearLayout> (Resource.Id.TOPLy), attachToRoot: true);
			_searchLayoutView.SetText (AppResources.ButtonGeneric_select, string.Empty);

			// The query runs once, synchronously, on the UI thread. _data keeps the full result,
			// so every search filters from it rather than from the previous filter's output.
			ActivityDbRepo repo = new ActivityDbRepo (Briteria.Common.App.Storage.NewDbConnection(AppSettings.CurrentUser.UserId));
			this._data = repo.RunGerericQuery (_queryParam, _scheduledId, AppSettings.CurrentUser.UserId);
			GenericQueryAdapterParameter p = new GenericQueryAdapterParameter (_data, _columnParam);
			_adapter = new GenericQueryAdapter (this.ApplicationContext, p);

			((Android.Views.View)FindViewById<ScrollView> (Resource.Id.MAINPage_ScrollView)).Visibility = ViewStates.Gone;

			var listViewMenu = FindViewById<ListView> (Resource.Id.MAINPage_ListView);
			listViewMenu.ChoiceMode = ChoiceMode.Single;
			listViewMenu.Adapter = _adapter;
			// Position 0 is the header, for which the adapter returns null, so tapping the header
			// does nothing.
			listViewMenu.ItemClick += delegate (object sender, AdapterView.ItemClickEventArgs e) {
				GenericData rdd = (GenericData)_adapter.GetItem (e.Position);
				if (rdd == null) return;
				string displayWord;
                object[] data = rdd.Values;
				// The display text is the output pattern with its {n} placeholders filled from the
				// row's values.
				displayWord = ReplaceDataInPattern (data, this._outputParam);

				Toast.MakeText (this, displayWord, ToastLength.Short).Show ();

				// This intent is handed to SetResult, not started. The caller receives the row's
				// first column as the linked id, the formatted text, the linked table it passed
				// in, and this page's name.
				Intent nextPageIntent = new Intent (this, typeof(ActivitiesPending));
				nextPageIntent.PutExtra ("LinkedTo_Id", rdd.C0);
				nextPageIntent.PutExtra ("LinkedTo_Value", displayWord);
				nextPageIntent.PutExtra ("LinkedTo_Table", this.Intent.GetStringExtra ("LinkedTo_Table"));
				nextPageIntent.PutExtra ("ReturnedPage", "SelectSubject");
				nextPageIntent.PutExtra ("PreviousPage", "SelectSubject");
				nextPageIntent.PutExtra ("Transition", (int)(RRConstants.Transition.RightToLeft));
                
                // The control id is forwarded only when the caller supplied one; otherwise the
                // result carries no such extra.
                if (this.Intent.HasExtra("CustomStep_ControlId")) {
                    nextPageIntent.PutExtra("CustomStep_ControlId", this.Intent.GetIntExtra("CustomStep_ControlId", -1));
                }
                    
				SetResult (Result.Ok, nextPageIntent);
				Finish ();
			};

			var searchButton = new ImageButton (this);
			_searchLayoutView.SetButton (searchButton);

			searchButton.Click += delegate (object sender, EventArgs arg) {
				string searchText = _searchLayoutView.GetText ();

				// Non-empty text keeps the rows in which any of columns C0 to C4 contains it,
				// ignoring case; for example "ab" matches a row whose C2 is "CAB". Empty text
				// restores the full result.
				if (!string.IsNullOrEmpty (searchText)) {
					searchText = searchText.ToLower ();
					Func<GenericData, bool> condition = g => (!string.IsNullOrEmpty (g.C0) && g.C0.ToLower ().Contains (searchText)
					              || (!string.IsNullOrEmpty (g.C1) && g.C1.ToLower ().Contains (searchText))
					              || (!string.IsNullOrEmpty (g.C2) && g.C2.ToLower ().Contains (searchText))
					              || (!string.IsNullOrEmpty (g.C3) && g.C3.ToLower ().Contains (searchText))
					              || (!string.IsNullOrEmpty (g.C4) && g.C4.ToLower ().Contains (searchText)));
					List<GenericData> FilteredData = _data.Where (condition).ToList ();
					_adapter.ChangeData (new GenericQueryAdapterParameter (FilteredData, _columnParam));
				} else {
					_adapter.ChangeData (new GenericQueryAdapterParameter (_data, _columnParam));
				}
			};

			((Android.Views.View)FindViewById<LinearLayout> (Resource.Id.MAINPage_TitledListView)).Visibility = ViewStates.Gone;
		}

		/// <summary>
		/// Replaces each {n} in the pattern with data[n]; an index past the end or a null value
		/// becomes empty text. For example, the pattern "{1} ({2})" with values [7, "Red", null]
		/// gives "Red ()".
		/// </summary>
		private string ReplaceDataInPattern(object[] data, string s) {
			return Regex.Replace(s, "{[0-9]*}", match => {
				int nValue = Convert.ToInt32 (match.ToString ().Replace ("{", "").Replace ("}", ""));

				if (nValue >= data.Length ) return string.Empty;
				if (data[nValue] == null) return string.Empty;
				return data [nValue].ToString();
			});
		}

		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult (requestCode, resultCode, data);
			// Applies the transition the returning activity asked for. If that activity reports
			// the main menu as its previous page, this page also goes back with "MainMenu", so the
			// chain of pages unwinds to it.
			if (data != null) {
				GuiHelper.ExecuteTransition (this, data);
				if (string.Equals (data.GetStringExtra ("PreviousPage"), "MainMenu", StringComparison.OrdinalIgnoreCase)) {
					this.Intent.PutExtra ("PreviousPage", "MainMenu");
					OnBack ("MainMenu");
				}
			}
		}

		internal class GenericQueryAdapterParameter
		{
			private string _columns;
			internal GenericQueryAdapterParameter (List<GenericData> data, string columns) {
				GenericData = data;
				_columns = columns;

				Columns = new List<string>();
				// A null or empty column list leaves Columns empty, which hides every header and
				// value column.
				if (!string.IsNullOrEmpty(_columns)) {					
					var rm = AppResources.ResourceManager;
					var ci = AppResources.Culture;

					foreach (var s in _columns.Split (new string[] { "," }, StringSplitOptions.RemoveEmptyEntries)) {
						var headerText = s;

						if (s.StartsWith ("@")) {
							// get text from resource
							headerText = s.Replace ("@", "");
							string resourceHeader = rm.GetString (headerText, ci);
							if (resourceHeader != null) {
								headerText = resourceHeader;
							}
						}
						Columns.Add (headerText);
					}
				}
			}

			public List<GenericData> GenericData {
				get;
				private set;
			}
			public List<string> Columns {
				get;
				private set;
			}
		}

		/// <summary>
		/// Lists the query rows after a single header row: position 0 is the header and position p
		/// shows row p-1. Count is therefore one more than the row count, and an empty result still
		/// shows the header.
		/// </summary>
		class GenericQueryAdapter : BaseAdapter
		{
			private GenericQueryAdapterParameter _param;
			private readonly Context _context;

            public GenericQueryAdapter(Context context, GenericQueryAdapterParameter param) {
				_context = context;
				_param = param;
			}

			public void ChangeData(GenericQueryAdapterParameter param) {
				_param = param;
				NotifyDataSetChanged ();
			}

			public override Java.Lang.Object GetItem(int position) {
				if (position <= 0) return null;
				else return _param.GenericData[position - 1];
			}

			public override int Count {
				get { return _param.GenericData.Count + 1; }
			}

			public override long GetItemId(int position) {
				int nId = 0;
				if (position > 0) {
					// The row's first column is converted to the numeric id; the header row gets
					// id 0.
					nId = Convert.ToInt32(_param.GenericData[position - 1].C0);
				}
				return nId;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				View view;
				if (position == 0) {
					// Header and data rows use different layouts, so a recycled view is reused
					// only if it contains the header layout; otherwise a new header is inflated.
					if (convertView == null || convertView.FindViewById<LinearLayout>(Resource.Id.GEN_SEL_LIST_Header) == null ) {
						view = ((LayoutInflater)_context.GetSystemService (Context.LayoutInflaterService)).Inflate (
							Resource.Layout.Generic_SelectSubject_List_Header, parent, false);
					} else {
						view = convertView;
					}

					TextView t0 = view.FindViewById<TextView> (Resource.Id.GEN_SEL_LIST_HEADER_0);
					TextView t1 = view.FindViewById<TextView> (Resource.Id.GEN_SEL_LIST_HEADER_1);
					TextView t2 = view.FindViewById<TextView> (Resource.Id.GEN_SEL_LIST_HEADER_2);
					TextView t3 = view.FindViewById<TextView> (Resource.Id.GEN_SEL_LIST_HEADER_3);
					TextView t4 = view.FindViewById<TextView> (Resource.Id.GEN_SEL_LIST_HEADER_4);

					// Column 0 is never shown, so slot n is visible only when there are more than
					// n columns. For example, 3 columns show slots 1 and 2 and hide slots 3 and 4.
					// With no rows, the header shows no columns at all.
					var elementCount = this._param.GenericData.Any () ? _param.Columns.Count : 0;
					t0.Visibility = ViewStates.Gone;
					t1.Visibility = elementCount > 1 ? ViewStates.Visible : ViewStates.Gone;
					t2.Visibility = elementCount > 2 ? ViewStates.Visible : ViewStates.Gone;
					t3.Visibility = elementCount > 3 ? ViewStates.Visible : ViewStates.Gone;
					t4.Visibility = elementCount > 4 ? ViewStates.Visible : ViewStates.Gone;

					if (elementCount > 4) t4.Text = _param.Columns [4];
					if (elementCount > 3) t3.Text = _param.Columns [3];
					if (elementCount > 2) t2.Text = _param.Columns [2];
					if (elementCount > 1) t1.Text = _param.Columns [1];
				}else {
					// Uses the same recycling check as the header: a recycled header view has no
					// value-0 field, so a fresh row layout is inflated instead.
					if ( convertView == null || convertView.FindViewById<TextView> (Resource.Id.GEN_SEL_LIST_VALUE_0) == null) {
						view = ((LayoutInflater)_context.GetSystemService (Context.LayoutInflaterService)).Inflate (
							Resource.Layout.Generic_SelectSubject_List_Item, parent, false);
					} else {
						view = convertView;
					}

					TextView t0 = view.FindViewById<TextView> (Resource.Id.GEN_SEL_LIST_VALUE_0);
					TextView t1 = view.FindViewById<TextView> (Resource.Id.GEN_SEL_LIST_VALUE_1);
					TextView t2 = view.FindViewById<TextView> (Resource.Id.GEN_SEL_LIST_VALUE_2);
					TextView t3 = view.FindViewById<TextView> (Resource.Id.GEN_SEL_LIST_VALUE_3);
					TextView t4 = view.FindViewById<TextView> (Resource.Id.GEN_SEL_LIST_VALUE_4);

					// Row slots follow the header's visibility rule but do not depend on whether
					// there is data. Each visible slot n shows Cn, or empty text when Cn is null.
					var elementCount = _param.Columns.Count;
					t0.Visibility = ViewStates.Gone;
					t1.Visibility = elementCount > 1 ? ViewStates.Visible : ViewStates.Gone;
					t2.Visibility = elementCount > 2 ? ViewStates.Visible : ViewStates.Gone;
					t3.Visibility = elementCount > 3 ? ViewStates.Visible : ViewStates.Gone;
					t4.Visibility = elementCount > 4 ? ViewStates.Visible : ViewStates.Gone;

					GenericData d = _param.GenericData[position-1];

					if (elementCount > 4 ) t4.Text = (d.C4 != null ) ? d.C4.ToString() : "";
					if (elementCount > 3) t3.Text = (d.C3 != null ) ? d.C3.ToString() : "";
					if (elementCount > 2) t2.Text = (d.C2 != null ) ? d.C2.ToString() : "";
					if (elementCount > 1) t1.Text = (d.C1 != null ) ? d.C1.ToString() : "";
				}
				return view;
			}
		}
	}
}
