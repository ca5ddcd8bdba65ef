/*
 * Shows a single date or a date range and lets the user switch between preset periods picked from
 * a popup menu. Init looks up the views, wires the start and end buttons to the host activity's
 * ShowDialog with the START_DATE or END_DATE id, and sets both dates to today at midnight.
 * SetPopupMenu attaches the menu, and a picked item's title goes to ChangeDate. ChangeDate
 * computes _StartDate and _EndDate, calls one of the three SetDate overloads to render them, shows
 * or hides the range labels, and finally stores the title as the current period. Only the two-date
 * SetDate writes its arguments to the date properties; the other overloads change text only.
 */
using System;
using System.Globalization;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Briteria.Resources.Pages;
using Briteria.UIEntities.Entities;
using Briteria.UIEntities.Constants;

namespace Briteria.Resources.UserControls
{
	internal class UGen_SelectDate : UserControl
	{
		public UGen_SelectDate (Android.App.Activity activity) : 
		base ((UActivity)activity)
		{ }

		/// <summary>
		/// Dialog ids that the start and end buttons pass to the host activity's ShowDialog; the id
		/// is the only thing that tells the activity which button asked.
		/// </summary>
		private const int START_DATE = 1;
		private const int END_DATE = 2;

		private LinearLayout _ViewDateRangeStartDateButton;
		private LinearLayout _ViewDateRangeEndDateButton;
		private LinearLayout _SelectPeriod;

		private TextView _ViewDateSimpleDay;
		private TextView _ViewDateSimpleDate;
		private TextView _ViewRangeStartDay;
		private TextView _ViewRangeStartDate;
		private TextView _ViewRangeEndDay;
		private TextView _ViewRangeEndDate;

		/// <summary>
		/// Start of the selected period, read by callers after ChangeDate or SetDate; it is
		/// DateTime.MinValue for the open-ended "UNTIL NOW" and pending "TODAY" periods.
		/// </summary>
		public DateTime _StartDate { get; set; }

		public DateTime _EndDate { get; set; }

		public PopupMenu _SelectPeriodPopupMenu;
		/// <summary>
		/// Set by ChangeDate: true only when the newly chosen title differs from the one shown
		/// before and is not "SELECT DATE".
		/// </summary>
		public bool _SelectedPeriodChanged;

		/// <summary>
		/// When true, choosing "TODAY" sets the start to DateTime.MinValue so the range covers
		/// everything up to now.
		/// </summary>
		public bool IsActivityPending { get; set;}

		private int _BackgroundColor;

		protected override int ClientResourceId ()
		{
			return Resource.Layout.UGEN_SelectDate;
		}

		public override void Init (Android.Views.ViewGroup layout, bool attachToRoot = true)
		{
			base.Init (layout, attachToRoot);

			_Container = Resource.Id.UGen_SelectDate;
			// Holds a resource id, not a color value; SetBackgroundColor later passes it to
			// SetBackgroundResource.
			_BackgroundColor = Resource.Color.WhiteColor;

			_SelectPeriod = _View.FindViewById<LinearLayout> (Resource.Id.UGen_SelectDate_SelectPeriod);
			_ViewDateSimpleDay = _View.FindViewById<TextView> (Resource.Id.UGen_SelectDate_ViewDateSimpleDay);
			_ViewDateSimpleDate = _View.FindViewById<TextView> (Resource.Id.UGen_SelectDate_ViewDateSimpleDate);
			_ViewRangeStartDay = _View.FindViewById<TextView> (Resource.Id.UGen_SelectDate_ViewRangeStartDay);
			_ViewRangeStartDate = _View.FindViewById<TextView> (Resource.Id.UGen_SelectDate_ViewRangeStartDate);
			_ViewRangeEndDay = _View.FindViewById<TextView> (Resource.Id.UGen_SelectDate_ViewRangeEndDay);
			_ViewRangeEndDate = _View.FindViewById<TextView> (Resource.Id.UGen_SelectDate_ViewRangeEndDate);

			_ViewDateRangeStartDateButton = _View.FindViewById<LinearLayout> (Resource.Id.UGen_SelectDate_ViewRangeStartDateButton);
			// ChangeDate's "SELECT DATE" branch also fires this handler through PerformClick.
			_ViewDateRangeStartDateButton.Click += (object o, EventArgs e) => {
					_Activity.ShowDialog(START_DATE);
				};

			_ViewDateRangeEndDateButton = _View.FindViewById<LinearLayout> (Resource.Id.UGen_SelectDate_ViewDateRangeEndDateButton);
			_ViewDateRangeEndDateButton.Click += (object o, EventArgs e) => {
				_Activity.ShowDialog(END_DATE);
			};

			// Both dates start as today with the time cut to midnight.
			_StartDate = new DateTime (DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
			_EndDate = new DateTime (DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
			IsActivityPending = false;
		}
		/// <summary>
		/// The argument is a menu resource id. Each call adds another Click handler to the period
		/// button, and every tap inflates a fresh PopupMenu. Item titles must match the literal
		/// strings ChangeDate compares against; otherwise no branch runs and only the label
		/// changes.
		/// </summary>
		public void SetPopupMenu(int PopupMenu)
		{
			// Looked up through the activity rather than _View, so this id must exist in the
			// activity's current layout.
			LinearLayout _SelectPeriodButton = _Activity.FindViewById<LinearLayout> (Resource.Id.UGen_SelectDate_SelectPeriod);

			_SelectPeriodButton.Click += delegate(object s, EventArgs arg) {

				_SelectPeriodPopupMenu = new PopupMenu (_Activity, _SelectPeriodButton);
				_SelectPeriodPopupMenu.MenuInflater.Inflate(PopupMenu, _SelectPeriodPopupMenu.Menu);
				
				_SelectPeriodPopupMenu.MenuItemClick += (object s1, PopupMenu.MenuItemClickEventArgs arg1) => {
					ChangeDate(arg1.Item.TitleFormatted.ToString());
				};
				
				_SelectPeriodPopupMenu.Show();
			};
		}
		/// <summary>
		/// Maps a period title to start and end dates and updates the display; the comparisons are
		/// case-sensitive against upper-case titles.
		/// </summary>
		public void ChangeDate(string selectPeriodNew)
		{
			// The previous label must be read here, before SetSelectPeriod at the end overwrites
			// it.
			string selectPeriodOld = _Activity.FindViewById<TextView> (Resource.Id.UGen_SelectDate_TextViewSelectPeriod).Text;

			// The two "TODAY" checks are separate ifs: when pending, the first one sets an open
			// start, the second is skipped, and the else-if chain below then finds no match.
			if (selectPeriodNew.Equals ("TODAY") && IsActivityPending) {
				_StartDate = DateTime.MinValue;
				_EndDate = DateTime.Now;
				SetDate (_EndDate);
			} 
			// Uses DateTime.Now, so both dates keep the current time of day, unlike the midnight
			// values set in Init.
			if (selectPeriodNew.Equals ("TODAY") && !IsActivityPending) {
				_StartDate = DateTime.Now;
				_EndDate = DateTime.Now;
				SetDate (_EndDate);
			} 
			else if (selectPeriodNew.CompareTo ("THIS WEEK") == 0) {
				// DayOfWeek counts Sunday as 0, and mapping it to 7 makes weeks run Monday to
				// Sunday. On a Wednesday (3), start = today - 2 (Monday) and end = today + 4
				// (Sunday).
				int dayOfWeek = Convert.ToInt32(DateTime.Now.DayOfWeek);
				if (dayOfWeek == 0)
					dayOfWeek = 7;

				_StartDate = new DateTime (DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
				_EndDate = new DateTime (DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
				_StartDate = _StartDate.AddDays(1 - dayOfWeek);
				_EndDate = _EndDate.AddDays (7 - dayOfWeek);
					
				SetDate (_StartDate, _EndDate);
				// Fixed ranges lock both date buttons and hide the range labels and separators.
				_ViewDateRangeStartDateButton.Clickable = false;
				_ViewDateRangeEndDateButton.Clickable = false;

				_View.FindViewById<View> (Resource.Id.UGen_SelectDate_ViewRangeStartSeparator).Visibility = Android.Views.ViewStates.Gone;
				_View.FindViewById<View> (Resource.Id.UGen_SelectDate_ViewRangeEndSeparator).Visibility = Android.Views.ViewStates.Gone;
				_View.FindViewById<LinearLayout> (Resource.Id.UGen_SelectDate_ViewRangeStartLabel).Visibility = Android.Views.ViewStates.Gone;
				_View.FindViewById<LinearLayout> (Resource.Id.UGen_SelectDate_ViewRangeEndLabel).Visibility = Android.Views.ViewStates.Gone;
			}
			else if (selectPeriodNew.CompareTo ("LAST WEEK") == 0) {
				int dayOfWeek = Convert.ToInt32(DateTime.Now.DayOfWeek);
				if (dayOfWeek == 0)
					dayOfWeek = 7;

				_StartDate = new DateTime (DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
				_EndDate = new DateTime (DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
				// One week earlier than "THIS WEEK". On a Wednesday (3), start = today - 9 (last
				// Monday) and end = today - 3 (last Sunday); on a Sunday (7), start = today - 13
				// and end = today - 7.
				_StartDate = _StartDate.AddDays(-6 - dayOfWeek);
				_EndDate = _EndDate.AddDays(-dayOfWeek);
					
				SetDate (_StartDate, _EndDate);
				_ViewDateRangeStartDateButton.Clickable = false;
				_ViewDateRangeEndDateButton.Clickable = false;

				_View.FindViewById<View> (Resource.Id.UGen_SelectDate_ViewRangeStartSeparator).Visibility = Android.Views.ViewStates.Gone;
				_View.FindViewById<View> (Resource.Id.UGen_SelectDate_ViewRangeEndSeparator).Visibility = Android.Views.ViewStates.Gone;
				_View.FindViewById<LinearLayout> (Resource.Id.UGen_SelectDate_ViewRangeStartLabel).Visibility = Android.Views.ViewStates.Gone;
				_View.FindViewById<LinearLayout> (Resource.Id.UGen_SelectDate_ViewRangeEndLabel).Visibility = Android.Views.ViewStates.Gone;

			}
			else if (selectPeriodNew.CompareTo ("NEXT 7 DAYS") == 0) {
				// The start is set to a literal date, and only the end is displayed, prefixed with
				// "Until".
				_StartDate = new DateTime (2013, 01, 01);
				// Seven days ahead, keeping the current time of day.
				_EndDate = DateTime.Now.AddDays (7);

				SetDate ("Until", _EndDate);
				_ViewDateRangeStartDateButton.Clickable = false;
				_ViewDateRangeEndDateButton.Clickable = false;

				_View.FindViewById<View> (Resource.Id.UGen_SelectDate_ViewRangeStartSeparator).Visibility = Android.Views.ViewStates.Gone;
				_View.FindViewById<View> (Resource.Id.UGen_SelectDate_ViewRangeEndSeparator).Visibility = Android.Views.ViewStates.Gone;
				_View.FindViewById<LinearLayout> (Resource.Id.UGen_SelectDate_ViewRangeStartLabel).Visibility = Android.Views.ViewStates.Gone;
				_View.FindViewById<LinearLayout> (Resource.Id.UGen_SelectDate_ViewRangeEndLabel).Visibility = Android.Views.ViewStates.Gone;
			} 
			else if (selectPeriodNew.CompareTo ("THIS MONTH") == 0) {
				// The last day of the month is found by stepping to the first of the next month
				// and back one day: February 2024 gives 02/01/24 to 02/29/24.
				_StartDate = new DateTime (DateTime.Now.Year, DateTime.Now.Month, 1);
				_EndDate = new DateTime (DateTime.Now.Year, DateTime.Now.Month, 1);
				_EndDate = _EndDate.AddMonths (1);
				_EndDate = _EndDate.AddDays (-1);

				SetDate (_StartDate, _EndDate);
				_ViewDateRangeStartDateButton.Clickable = false;
				_ViewDateRangeEndDateButton.Clickable = false;

				_View.FindViewById<View> (Resource.Id.UGen_SelectDate_ViewRangeStartSeparator).Visibility = Android.Views.ViewStates.Gone;
				_View.FindViewById<View> (Resource.Id.UGen_SelectDate_ViewRangeEndSeparator).Visibility = Android.Views.ViewStates.Gone;
				_View.FindViewById<LinearLayout> (Resource.Id.UGen_SelectDate_ViewRangeStartLabel).Visibility = Android.Views.ViewStates.Gone;
				_View.FindViewById<LinearLayout> (Resource.Id.UGen_SelectDate_ViewRangeEndLabel).Visibility = Android.Views.ViewStates.Gone;
			}
			else if (selectPeriodNew.CompareTo ("NEXT 30 DAYS") == 0) {
				_StartDate = new DateTime (2013, 01, 01);
				// AddMonths keeps the day number where it can, so the span is one calendar month
				// rather than exactly 30 days: Jan 31 becomes Feb 28 or 29.
				_EndDate = DateTime.Now.AddMonths (1);

				SetDate ("Until", _EndDate);
				_ViewDateRangeStartDateButton.Clickable = false;
				_ViewDateRangeEndDateButton.Clickable = false;

				_View.FindViewById<View> (Resource.Id.UGen_SelectDate_ViewRangeStartSeparator).Visibility = Android.Views.ViewStates.Gone;
				_View.FindViewById<View> (Resource.Id.UGen_SelectDate_ViewRangeEndSeparator).Visibility = Android.Views.ViewStates.Gone;
				_View.FindViewById<LinearLayout> (Resource.Id.UGen_SelectDate_ViewRangeStartLabel).Visibility = Android.Views.ViewStates.Gone;
				_View.FindViewById<LinearLayout> (Resource.Id.UGen_SelectDate_ViewRangeEndLabel).Visibility = Android.Views.ViewStates.Gone;
			}

			else if(selectPeriodNew.CompareTo("SELECT DATE") == 0){
				// Shows the current dates as a range, opens the start dialog through PerformClick
				// and unhides the range labels; the end button is re-enabled only by callEndDate.
				SetDate (_StartDate, _EndDate);
				_ViewDateRangeStartDateButton.PerformClick();
				_ViewDateRangeStartDateButton.Clickable = true;

				_View.FindViewById<View> (Resource.Id.UGen_SelectDate_ViewRangeStartSeparator).Visibility = Android.Views.ViewStates.Visible;
				_View.FindViewById<View> (Resource.Id.UGen_SelectDate_ViewRangeEndSeparator).Visibility = Android.Views.ViewStates.Visible;
				_View.FindViewById<LinearLayout> (Resource.Id.UGen_SelectDate_ViewRangeStartLabel).Visibility = Android.Views.ViewStates.Visible;
				_View.FindViewById<LinearLayout> (Resource.Id.UGen_SelectDate_ViewRangeEndLabel).Visibility = Android.Views.ViewStates.Visible;
			}
			else if(selectPeriodNew.CompareTo("UNTIL NOW") == 0){
				// Start is DateTime.MinValue so the range has no lower bound; the end is today at
				// midnight.
				_EndDate = new DateTime (DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
				DateTime minDate = DateTime.MinValue;
				_StartDate = minDate;

				SetDate ("Until " , _EndDate);
				_ViewDateRangeStartDateButton.Clickable = false;
				_ViewDateRangeEndDateButton.Clickable = false;
				
				_View.FindViewById<View> (Resource.Id.UGen_SelectDate_ViewRangeStartSeparator).Visibility = Android.Views.ViewStates.Gone;
				_View.FindViewById<View> (Resource.Id.UGen_SelectDate_ViewRangeEndSeparator).Visibility = Android.Views.ViewStates.Gone;
				_View.FindViewById<LinearLayout> (Resource.Id.UGen_SelectDate_ViewRangeStartLabel).Visibility = Android.Views.ViewStates.Gone;
				_View.FindViewById<LinearLayout> (Resource.Id.UGen_SelectDate_ViewRangeEndLabel).Visibility = Android.Views.ViewStates.Gone;
			}

			// Choosing the period already shown, or choosing "SELECT DATE", counts as no change.
			if ((selectPeriodNew.CompareTo (selectPeriodOld) != 0)  && selectPeriodNew.CompareTo("SELECT DATE") != 0) {
				_SelectedPeriodChanged = true;
			} else {
				_SelectedPeriodChanged = false;
			}
				

			SetSelectPeriod (selectPeriodNew);
		}

		/// <summary>
		/// Opens the end-date dialog through the button's Click handler and re-enables the button,
		/// which every preset period disables.
		/// </summary>
		public void callEndDate()
		{
			_ViewDateRangeEndDateButton.PerformClick();
			_ViewDateRangeEndDateButton.Clickable = true;
		}

		/// <summary>
		/// Single-date view: shows the unique-date block and hides the range. For example,
		/// 2024-03-05 renders as "TUE" and "03/05/24". Leaves _StartDate and _EndDate unchanged.
		/// </summary>
		public void SetDate(DateTime date)
		{
			_View.FindViewById<LinearLayout> (Resource.Id.UGen_SelectDate_ViewUniqueDate).Visibility = Android.Views.ViewStates.Visible;
			_View.FindViewById<LinearLayout> (Resource.Id.UGen_SelectDate_ViewRange).Visibility = Android.Views.ViewStates.Gone;

			// Invariant culture keeps English day names and the month-first format whatever the
			// device locale.
			_ViewDateSimpleDay.Text = date.ToString ("ddd", CultureInfo.InvariantCulture).ToUpper ();
			_ViewDateSimpleDate.Text = date.ToString ("MM/dd/yy", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The only overload that writes _StartDate and _EndDate, so a caller outside ChangeDate
		/// can set a range through it.
		/// </summary>
		public void SetDate(DateTime startDate, DateTime endDate)
		{
			_StartDate = startDate;
			_EndDate = endDate;
			
			_View.FindViewById<LinearLayout> (Resource.Id.UGen_SelectDate_ViewUniqueDate).Visibility = Android.Views.ViewStates.Gone;
			_View.FindViewById<LinearLayout> (Resource.Id.UGen_SelectDate_ViewRange).Visibility = Android.Views.ViewStates.Visible;
			
			_ViewRangeStartDay.Text = startDate.ToString ("ddd", CultureInfo.InvariantCulture).ToUpper ();
			_ViewRangeStartDate.Text = startDate.ToString ("MM/dd/yy", CultureInfo.InvariantCulture);
			
			_ViewRangeEndDay.Text = endDate.ToString ("ddd", CultureInfo.InvariantCulture).ToUpper ();
			_ViewRangeEndDate.Text = endDate.ToString ("MM/dd/yy", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Like the single-date overload, but the day name is prefixed with text and two spaces,
		/// e.g. "Until  FRI".
		/// </summary>
		public void SetDate(string text, DateTime date)
		{
			_View.FindViewById<LinearLayout> (Resource.Id.UGen_SelectDate_ViewUniqueDate).Visibility = Android.Views.ViewStates.Visible;
			_View.FindViewById<LinearLayout> (Resource.Id.UGen_SelectDate_ViewRange).Visibility = Android.Views.ViewStates.Gone;

			_ViewDateSimpleDay.Text = text + "  " + date.ToString ("ddd", CultureInfo.InvariantCulture).ToUpper ();
			_ViewDateSimpleDate.Text = date.ToString ("MM/dd/yy", CultureInfo.InvariantCulture);
		}

		//Selected period e.i.: today
		public string GetSelectPeriod()
		{
			return _Activity.FindViewById<TextView> (Resource.Id.UGen_SelectDate_TextViewSelectPeriod).Text;
		}
		/// <summary>
		/// Writes the label that ChangeDate later reads back as the previous period.
		/// </summary>
		public void SetSelectPeriod(string selectPeriod){
			_Activity.FindViewById<TextView> (Resource.Id.UGen_SelectDate_TextViewSelectPeriod).Text = selectPeriod;
		}
		

		/// <summary>
		/// color is a resource id; it is remembered in _BackgroundColor and applied with
		/// SetBackgroundResource.
		/// </summary>
		public void SetBackgroundColor(int color)
		{
			_BackgroundColor = color;
			_View.FindViewById<LinearLayout>(Resource.Id.UGen_SelectDate).SetBackgroundResource (_BackgroundColor);
		}
	}
}
