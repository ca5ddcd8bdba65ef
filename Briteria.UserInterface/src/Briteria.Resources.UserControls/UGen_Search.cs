/*
 * Wraps a search bar layout: an input field that shows italic text while empty and normal text
 * once something is typed, plus key handling that hides the keyboard on Enter and navigates back
 * on Back. A search icon relays touch releases to a button supplied by the caller. Init must run
 * before any other member, since it locates both views that the other methods use.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Graphics;

using Briteria.Resources.Pages;

namespace Briteria.Resources.UserControls
{
	internal class UGen_Search : UserControl
	{
		private EditText _TextSearch;
		private ImageButton _ButtonSearch;

		public UGen_Search(UActivity activity) : base(activity)
		{
		}

		#region override Methods
		protected override int ClientResourceId()
		{
			return Resource.Layout.UGen_Search;
		}
		#endregion
		#region Logic
		public override void Init(ViewGroup layout, bool attachToRoot = true)
		{
			base.Init(layout, attachToRoot);
			_Container = Resource.Id.UGen_SearchBar_Container;
			_TextSearch = _View.FindViewById<EditText>(Resource.Id.UGen_SearchBar_TextSearch);

			_TextSearch.SetTypeface (Typeface.SansSerif, TypefaceStyle.Italic);
			// Italic marks the empty state, where only the hint shows; any typed or assigned text
			// switches the field to normal style.
			_TextSearch.AfterTextChanged += delegate(object sender, Android.Text.AfterTextChangedEventArgs args) {
				if(_TextSearch.Text.Length == 0 )
					_TextSearch.SetTypeface (Typeface.SansSerif, TypefaceStyle.Italic);
				else 
					_TextSearch.SetTypeface (Typeface.SansSerif, TypefaceStyle.Normal);
			};
			// Only key-down events are handled, so the matching key-up of each press returns at
			// once and nothing runs twice.
			_TextSearch.KeyPress += delegate(object sender, View.KeyEventArgs args) {
				if(args.Event.Action != KeyEventActions.Down)
					return;
				if(args.KeyCode == Keycode.Enter){
					// Closes the soft keyboard using the window token of whichever view currently
					// has focus in the activity.
					var inputManager =(InputMethodManager) _Activity.GetSystemService(Android.Content.Context.InputMethodService);
					inputManager.HideSoftInputFromWindow (_Activity.CurrentFocus.WindowToken, HideSoftInputFlags.None);

				}
				else if(args.KeyCode == Keycode.Back){
					_Activity.OnBack(null);
				}
				else { 
					// Keys without a printable label are left unhandled so the system processes
					// them; printable keys are appended to the text manually.
					if(args.Event.DisplayLabel == 0)
						args.Handled = false;
					else
						_TextSearch.Text += args.Event.DisplayLabel;

					// Puts the caret after the last character once the text has been reassigned.
					_TextSearch.SetSelection (_TextSearch.Text.Length);
				}
			};

			_ButtonSearch = _View.FindViewById<ImageButton> (Resource.Id.UGen_SearchBar_ButtonSearch);

		}
		public void SetBodyHeight(double textHeight){
			// textHeight is in dp and is converted to pixels by the base class helper.
			_TextSearch.SetHeight (ConvertDpToPixels (textHeight));
		}


		public void SetText(string bodyHint, string bodyText){

			_TextSearch.Hint = bodyHint;
			_TextSearch.Text = bodyText;

		}

		public void SetButton(ImageButton button){

			// Each call adds another handler next to any earlier ones; the supplied button is
			// clicked only when the finger lifts, not on press.
			this._ButtonSearch.Touch += delegate(object o, View.TouchEventArgs e) {

				if(e.Event.Action == MotionEventActions.Up)
					button.PerformClick();

			};
		}

		public string GetText(){
			return _TextSearch.Text;
		}

		#endregion
	}
}
