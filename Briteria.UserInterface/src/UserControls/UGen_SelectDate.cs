/*
 * Date-period selector: tapping the period area opens a popup menu, and each menu item maps to a
 * FilterDatePeriod that ChangeDate turns into StartDate and EndDate. ChangeDate then shows either
 * a single date (the simple view) or a start-to-end range (the range view), hides or reveals the
 * range widgets, records whether the period changed, and writes the period's name into the label.
 * The start and end buttons ask the hosting activity to show dialog 1 or 2, so custom dates are
 * picked in the activity's dialogs. SetPopupMenu must be called before the first tap, and
 * IsActivityPending should be set after Init, which resets it to false.
 */
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Briteria.UserInterface.Pages;
using System;
using System.Globalization;
using Java.Util;

namespace Briteria.UserInterface.UserControls
{
    internal class UGen_SelectDate : UserControl
    {
        /// <summary>
        /// Dialog ids passed to the activity's ShowDialog; the activity has to recognize 1 and 2 to
        /// open the start and end pickers.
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
        /// Last period applied by ChangeDate, compared with the next one to set
        /// SelectedPeriodChanged.
        /// </summary>
        private FilterDatePeriod _previousFilter;

        /// <summary>
        /// Menu resource inflated into the popup; LocalizeMenu also switches on it to choose the
        /// titles.
        /// </summary>
        private int _popupMenuResId;
        /// <summary>
        /// Holds a color resource id, not a color value; only SetBackgroundColor applies it.
        /// </summary>
        private int _backgroundColor;

        /// <summary>
        /// Rebuilt on every tap of the period area; null until the first tap.
        /// </summary>
        public PopupMenu SelectPeriodPopupMenu { get; private set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        /// <summary>
        /// True after ChangeDate picks a period that differs from the previous one and is not
        /// SelectedDate; false otherwise, including when the same period is picked again.
        /// </summary>
        public Boolean SelectedPeriodChanged { get; set; }
        /// <summary>
        /// Affects only the Today period: when true, Today spans everything up to today instead of
        /// a single day.
        /// </summary>
        public Boolean IsActivityPending  { get; set; }

        public UGen_SelectDate(Activity activity) : base((UActivity)activity)
        {
        }

        protected override int ClientResourceId()
        {
            return Resource.Layout.control_select_date;
        }

        public override void Init(ViewGroup layout, bool attachToRoot = true)
        {
            base.Init(layout, attachToRoot);
            _containerResourceId = Resource.Id.PlaceSelectDate;
            _backgroundColor = Resource.Color.colorBriteriaWhiteBackground;

            // Select date period
            _SelectPeriod = View.FindViewById<LinearLayout>(Resource.Id.ViewSelectDateSelectPeriod);
            _SelectPeriod.Click += (sender, arg) =>
            {
                // A new popup is built on each tap, so each menu instance gets its click handler
                // exactly once.
                SelectPeriodPopupMenu = new PopupMenu(_activity, _SelectPeriod);
                SelectPeriodPopupMenu.MenuInflater.Inflate(_popupMenuResId, SelectPeriodPopupMenu.Menu);

                SelectPeriodPopupMenu.MenuItemClick += (o, args) =>
                {
                    ChangeDate(args.Item.ItemId);
                };

                // Runs after inflation, so the AppResources strings replace the titles from the
                // menu resource.
                LocalizeMenu(SelectPeriodPopupMenu);

                 SelectPeriodPopupMenu.Show();
            };

            // Prepare time and date strings
            _ViewDateSimpleDay = View.FindViewById<TextView>(Resource.Id.ViewDateSimpleDay);
            _ViewDateSimpleDate = View.FindViewById<TextView>(Resource.Id.ViewDateSimpleDate);
            _ViewRangeStartDay = View.FindViewById<TextView>(Resource.Id.ViewDateRangeStartDay);
            _ViewRangeStartDate = View.FindViewById<TextView>(Resource.Id.ViewDateRangeStartDate);
            _ViewRangeEndDay = View.FindViewById<TextView>(Resource.Id.ViewDateRangeEndDay);
            _ViewRangeEndDate = View.FindViewById<TextView>(Resource.Id.ViewDateRangeEndDate);

            _ViewDateRangeStartDateButton = View.FindViewById<LinearLayout>(Resource.Id.ViewDateRangeStartDateButton);
            _ViewDateRangeStartDateButton.Click += (object o, EventArgs e) =>
            {
                // Opens the activity's managed dialog with id 1; the date is picked there.
                _activity.ShowDialog(START_DATE);
            };
            _ViewDateRangeEndDateButton = View.FindViewById<LinearLayout>(Resource.Id.ViewDateRangeEndDateButton);
            _ViewDateRangeEndDateButton.Click += (object o, EventArgs e) =>
            {
                _activity.ShowDialog(END_DATE);
            };
            // Defaults match the Today period, but Init makes no SetDate call, so the date text
            // views keep their layout content until ChangeDate or SetDate runs.
            StartDate = DateTime.Today;
            EndDate = DateTime.Today;
            _previousFilter = FilterDatePeriod.Today;
            
            // Default setting
            SetSelectPeriod(AppResources.TimeFilter_today);
            IsActivityPending = false;
        }

        /// <summary>
        /// The id is read when the popup is built, so this must be called before the user taps the
        /// period area.
        /// </summary>
        public void SetPopupMenu(int popupMenuResId)
        {
            _popupMenuResId = popupMenuResId;
        }

        /// <summary>
        /// None is 0 and the rest count up from 1; GetPeriodByMenuId returns None for an unknown
        /// menu item id.
        /// </summary>
        enum FilterDatePeriod { None = 0, Today, ThisWeek, ThisMonth,
                                LastWeek, Next7Days, Next30Days,
                                SelectedDate, OldActivities, RealTimeData, UntilNow}; 

        /// <summary>
        /// Maps the menu item to a period, sets StartDate and EndDate, and updates the date views,
        /// then sets SelectedPeriodChanged and the label. Periods without a branch below (None,
        /// OldActivities, RealTimeData) keep the current dates and views but still update the flag
        /// and the label; None gives an empty label.
        /// </summary>
        public void ChangeDate(int itemId)
        {
            FilterDatePeriod period = GetPeriodByMenuId(itemId);
            DateTime today = DateTime.Today;

            // Pending Today spans DateTime.MinValue to today. The next check is a separate if
            // rather than an else if, but its condition is false here, and no later branch matches
            // Today.
            if(period == FilterDatePeriod.Today && IsActivityPending)
            {
                StartDate = DateTime.MinValue;
                EndDate = today;
                SetDate(EndDate);
            }
            // Plain Today is a single day. Neither Today branch changes the visibility of the
            // range widgets; SetDate(DateTime) switches to the simple view instead.
            if (period == FilterDatePeriod.Today && IsActivityPending == false)
            {
                StartDate = today;
                EndDate = today;
                SetDate(EndDate);
            }
            else if (period == FilterDatePeriod.ThisWeek)
            {
                // Converts .NET's Sunday = 0 numbering to Monday = 1 through Sunday = 7: Sunday
                // gives (0+6)%7+1 = 7 and Wednesday gives (3+6)%7+1 = 3.
                int dayOfWeek = (Convert.ToInt32(today.DayOfWeek) + 6) % 7 + 1;
                // Steps back to Monday, for example Wednesday minus 2 days; EndDate is the Sunday
                // six days later.
                StartDate = today.AddDays(1 - dayOfWeek);
                EndDate = StartDate.AddDays(6);
                // SetDate with two dates also writes StartDate and EndDate, here with the same
                // values.
                SetDate(StartDate,EndDate);

                // Fixed periods disable the range buttons and hide the end button, the From layout
                // and the two views below; SelectedDate shows them again.
                this._ViewDateRangeStartDateButton.Clickable = false;
                this._ViewDateRangeEndDateButton.Clickable = false;

                View.FindViewById<View>(Resource.Id.TrattinoDataSotto).Visibility = ViewStates.Gone;
                View.FindViewById<View>(Resource.Id.LinearLayout1).Visibility = ViewStates.Gone;
                View.FindViewById<LinearLayout>(Resource.Id.ViewDateRangeEndDateButton).Visibility = ViewStates.Gone;
                View.FindViewById<LinearLayout>(Resource.Id.From).Visibility = ViewStates.Gone;
 
            }
            else if (period == FilterDatePeriod.LastWeek)
            {
                int dayOfWeek = (Convert.ToInt32(today.DayOfWeek) + 6) % 7 + 1;
                // Today minus its Monday-based number lands on the previous Sunday, for example
                // Wednesday minus 3. StartDate is the Monday six days before that.
                EndDate = today.AddDays(-dayOfWeek);
                StartDate = EndDate.AddDays(-6);
                SetDate(StartDate, EndDate);

                this._ViewDateRangeStartDateButton.Clickable = false;
                this._ViewDateRangeEndDateButton.Clickable = false;
                View.FindViewById<View>(Resource.Id.TrattinoDataSotto).Visibility = ViewStates.Gone;
                View.FindViewById<View>(Resource.Id.LinearLayout1).Visibility = ViewStates.Gone;
                View.FindViewById<LinearLayout>(Resource.Id.ViewDateRangeEndDateButton).Visibility = ViewStates.Gone;
                View.FindViewById<LinearLayout>(Resource.Id.From).Visibility = ViewStates.Gone;
            }
            else if (period == FilterDatePeriod.Next7Days)
            {
                // Starts today and ends seven days later; only the end date is shown, prefixed
                // with the end-date text.
                StartDate = DateTime.Today;
                EndDate = today.AddDays(7);
                SetDate(AppResources.ActivityFilter_end_date_text, EndDate);

                this._ViewDateRangeStartDateButton.Clickable = false;
                this._ViewDateRangeEndDateButton.Clickable = false;
                View.FindViewById<View>(Resource.Id.TrattinoDataSotto).Visibility = ViewStates.Gone;
                View.FindViewById<View>(Resource.Id.LinearLayout1).Visibility = ViewStates.Gone;
                View.FindViewById<LinearLayout>(Resource.Id.ViewDateRangeEndDateButton).Visibility = ViewStates.Gone;
                View.FindViewById<LinearLayout>(Resource.Id.From).Visibility = ViewStates.Gone;
            }
            else if (period == FilterDatePeriod.ThisMonth)
            {
                StartDate = new DateTime(today.Year, today.Month, 1);
                // The first day of next month minus one day is the last day of this month: 30 for
                // a 30-day month, and 28 or 29 for February.
                EndDate = StartDate.AddMonths(1).AddDays(-1);
                SetDate(StartDate, EndDate);

                this._ViewDateRangeStartDateButton.Clickable = false;
                this._ViewDateRangeEndDateButton.Clickable = false;
                View.FindViewById<View>(Resource.Id.TrattinoDataSotto).Visibility = ViewStates.Gone;
                View.FindViewById<View>(Resource.Id.LinearLayout1).Visibility = ViewStates.Gone;
                View.FindViewById<LinearLayout>(Resource.Id.ViewDateRangeEndDateButton).Visibility = ViewStates.Gone;
                View.FindViewById<LinearLayout>(Resource.Id.From).Visibility = ViewStates.Gone;
            }
            else if (period == FilterDatePeriod.Next30Days)
            {
                // Same layout as Next7Days, with a 30-day span.
                StartDate = DateTime.Today;
                EndDate = today.AddDays(30);
                SetDate(AppResources.ActivityFilter_end_date_text, EndDate);
                this._ViewDateRangeStartDateButton.Clickable = false;
                this._ViewDateRangeEndDateButton.Clickable = false;
                View.FindViewById<View>(Resource.Id.TrattinoDataSotto).Visibility = ViewStates.Gone;
                View.FindViewById<View>(Resource.Id.LinearLayout1).Visibility = ViewStates.Gone;
                View.FindViewById<LinearLayout>(Resource.Id.ViewDateRangeEndDateButton).Visibility = ViewStates.Gone;
                View.FindViewById<LinearLayout>(Resource.Id.From).Visibility = ViewStates.Gone;


            }
            else if (period == FilterDatePeriod.SelectedDate)
            {
                // Shows the current StartDate and EndDate as a range, then clicks the start button
                // so the activity opens the start-date dialog. The end button is not made
                // clickable here; callEndDate does that when it opens the end dialog.
                SetDate(StartDate, EndDate);
                this._ViewDateRangeStartDateButton.PerformClick();
                this._ViewDateRangeStartDateButton.Clickable = true;

                View.FindViewById<View>(Resource.Id.TrattinoDataSotto).Visibility = ViewStates.Visible;
                View.FindViewById<View>(Resource.Id.LinearLayout1).Visibility = ViewStates.Visible;
                View.FindViewById<LinearLayout>(Resource.Id.ViewDateRangeEndDateButton).Visibility = ViewStates.Visible;
                View.FindViewById<LinearLayout>(Resource.Id.From).Visibility = ViewStates.Visible;
            }
            else if (period == FilterDatePeriod.UntilNow)
            {
                // Covers everything up to today, so only the end date is shown.
                StartDate = DateTime.MinValue;
                EndDate = today;
                SetDate(AppResources.ActivityFilter_end_date_text, EndDate);
                this._ViewDateRangeStartDateButton.Clickable = false;
                this._ViewDateRangeEndDateButton.Clickable = false;
                View.FindViewById<View>(Resource.Id.TrattinoDataSotto).Visibility = ViewStates.Gone;
                View.FindViewById<View>(Resource.Id.LinearLayout1).Visibility = ViewStates.Gone;
                View.FindViewById<LinearLayout>(Resource.Id.ViewDateRangeEndDateButton).Visibility = ViewStates.Gone;
                View.FindViewById<LinearLayout>(Resource.Id.From).Visibility = ViewStates.Gone;

            }

            // SelectedDate never counts as a change, even when it follows a different period.
            if (period != _previousFilter && period != FilterDatePeriod.SelectedDate)
            {
                SelectedPeriodChanged = true;
            }
            else
            {
                SelectedPeriodChanged = false;
            }
            // Stored for every period, including SelectedDate and None.
            _previousFilter = period;

            SetSelectPeriod(GetFilterDatePeriodToString(period));



        }

        /// <summary>
        /// Opens the end-date dialog through the button's click handler, then makes the button
        /// clickable.
        /// </summary>
        public void callEndDate()
        {
            this._ViewDateRangeEndDateButton.PerformClick();
            this._ViewDateRangeEndDateButton.Clickable = true;
        }

        /// <summary>
        /// Simple view with one date: the day, formatted with the day-only format and upper-cased,
        /// and the date in the short format.
        /// </summary>
        public void SetDate(DateTime date)
        {
            this.View.FindViewById<LinearLayout>(Resource.Id.ViewDateSimple).Visibility = ViewStates.Visible;
            this.View.FindViewById<LinearLayout>(Resource.Id.ViewDateRange).Visibility = ViewStates.Gone;
            // Uses the invariant culture when AppResources has no culture set.
            CultureInfo culture = AppResources.Culture ?? CultureInfo.InvariantCulture;
            _ViewDateSimpleDay.Text = date.ToString(AppResources.ActivityFilter_only_day_format, culture).ToUpper();
            _ViewDateSimpleDate.Text = date.ToString(AppResources.ActivityFilter_short_date_format, culture);
        }

        /// <summary>
        /// Unlike the other overloads, this one also stores both dates in StartDate and EndDate.
        /// </summary>
        public void SetDate(DateTime startDate, DateTime endDate)
        {
            StartDate = startDate;
            EndDate = endDate;

            this.View.FindViewById<LinearLayout>(Resource.Id.ViewDateSimple).Visibility = ViewStates.Gone;
            this.View.FindViewById<LinearLayout>(Resource.Id.ViewDateRange).Visibility = ViewStates.Visible;
            CultureInfo culture = AppResources.Culture ?? CultureInfo.InvariantCulture;
            _ViewRangeStartDay.Text = startDate.ToString(AppResources.ActivityFilter_only_day_format, culture).ToUpper();
            _ViewRangeStartDate.Text = startDate.ToString(AppResources.ActivityFilter_short_date_format, culture);
            _ViewRangeEndDay.Text = endDate.ToString(AppResources.ActivityFilter_only_day_format, culture).ToUpper();
            _ViewRangeEndDate.Text = endDate.ToString(AppResources.ActivityFilter_short_date_format, culture);
        }

        /// <summary>
        /// Simple view whose day line is the text, a space, then the upper-cased day.
        /// </summary>
        public void SetDate(string text, DateTime date)
        {
            CultureInfo culture = AppResources.Culture ?? CultureInfo.InvariantCulture;
            this.View.FindViewById<LinearLayout>(Resource.Id.ViewDateSimple).Visibility = ViewStates.Visible;
            this.View.FindViewById<LinearLayout>(Resource.Id.ViewDateRange).Visibility = ViewStates.Gone;
            _ViewDateSimpleDay.Text = text + " " + date.ToString(AppResources.ActivityFilter_only_day_format, culture).ToUpper();
            _ViewDateSimpleDate.Text = date.ToString(AppResources.ActivityFilter_short_date_format, culture);
        }

        /// <summary>
        /// Reads the label through the activity rather than this control's View, so it gets the
        /// first view with that id in the activity's hierarchy.
        /// </summary>
        public string GetSelectPeriod()
        {
            return _activity.FindViewById<TextView>(Resource.Id.ViewSelectDateSelectPeriodText).Text;
        }

        /// <summary>
        /// The lookup goes through the activity, so the label is found only once this control's
        /// layout is in the activity's hierarchy; Init relies on that.
        /// </summary>
        public void SetSelectPeriod(string selectPeriod)
        {
            _activity.FindViewById<TextView>(Resource.Id.ViewSelectDateSelectPeriodText).Text = selectPeriod;
        }

        /// <summary>
        /// color is a resource id and is passed to SetBackgroundResource.
        /// </summary>
        public void SetBackgroundColor(int color)
        {
            _backgroundColor = color;
            View.FindViewById<LinearLayout>(Resource.Id.PlaceSelectDate).SetBackgroundResource(_backgroundColor);
        }

        /// <summary>
        /// Sets titles by position, not by id, so they follow the item order in each menu resource;
        /// a menu resource not listed here keeps its own titles.
        /// </summary>
        private void LocalizeMenu(PopupMenu selectPeriodPopupMenu)
        {
            // Returns early when there is no popup or no menu.
            IMenu menu = selectPeriodPopupMenu?.Menu;

            if (menu == null)
            {
                return;
            }

            switch (_popupMenuResId) {
                case Resource.Menu.menu_date_7days:
                    LocalizeIfExist(menu, 0, AppResources.TimeFilter_today);
                    LocalizeIfExist(menu, 1, AppResources.TimeFilter_this_week);
                    LocalizeIfExist(menu, 2, AppResources.TimeFilter_this_month);
                    LocalizeIfExist(menu, 3, AppResources.TimeFilter_select_date);
                    LocalizeIfExist(menu, 4, AppResources.TimeFilter_until_now);
                    break;
                case Resource.Menu.menu_date_pending:
                    LocalizeIfExist(menu, 0, AppResources.TimeFilter_today);
                    LocalizeIfExist(menu, 1, AppResources.TimeFilter_next_7_days);
                    LocalizeIfExist(menu, 2, AppResources.TimeFilter_next_30_days);
                    break;
                case Resource.Menu.menu_real_time:
                    LocalizeIfExist(menu, 0, AppResources.TimeFilter_until_now);
                    LocalizeIfExist(menu, 1, AppResources.TimeFilter_today);
                    LocalizeIfExist(menu, 2, AppResources.TimeFilter_last_week);
                    LocalizeIfExist(menu, 3, AppResources.TimeFilter_last_month);
                    break;
            }
        }

        /// <summary>
        /// menuId is used as an index into the menu; the title is set only when GetItem returns an
        /// item.
        /// </summary>
        private void LocalizeIfExist(IMenu menu, int menuId, string localizedString)
        {
            IMenuItem menuItem = menu.GetItem(menuId);
            if (menuItem == null)
            {
                return;
            }
            menuItem.SetTitle(localizedString);
        }

        /// <summary>
        /// Turns a period into its localized label; None and any unlisted value give an empty
        /// string.
        /// </summary>
        private string GetFilterDatePeriodToString(FilterDatePeriod fp)
        {
            switch (fp)
            {
                case FilterDatePeriod.Today:
                    return AppResources.TimeFilter_today;
                case FilterDatePeriod.ThisWeek:
                    return AppResources.TimeFilter_this_week;
                case FilterDatePeriod.ThisMonth:
                    return AppResources.TimeFilter_this_month;
                case FilterDatePeriod.LastWeek:
                    return AppResources.TimeFilter_last_week;
                case FilterDatePeriod.Next7Days:
                    return AppResources.TimeFilter_next_7_days;
                case FilterDatePeriod.Next30Days:
                    return AppResources.TimeFilter_next_30_days;
                case FilterDatePeriod.SelectedDate:
                    return AppResources.TimeFilter_select_date;
                case FilterDatePeriod.OldActivities:
                    return AppResources.TimeFilter_old_activities;
                case FilterDatePeriod.RealTimeData:
                    return AppResources.TimeFilter_real_time;
                case FilterDatePeriod.UntilNow:
                    return AppResources.TimeFilter_until_now;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Several menu ids share a period: menuDate7Days and menuDatePendingThisday give Today,
        /// menuDatePendingCompleted gives ThisWeek, and menuDatePendingOldActivities gives
        /// ThisMonth. Unknown ids give None, which has no date branch in ChangeDate.
        /// </summary>
        private FilterDatePeriod GetPeriodByMenuId(int itemId)
        {
            switch (itemId)
            {
                case Resource.Id.menuDate7Days:
                    return FilterDatePeriod.Today;
                case Resource.Id.menuDatePendingThisWeek:
                    return FilterDatePeriod.Next7Days;
                case Resource.Id.menuDatePendingThisMonth:
                    return FilterDatePeriod.Next30Days;
                case Resource.Id.menuDateWeek:
                    return FilterDatePeriod.ThisWeek;
                case Resource.Id.menuDateMonth:
                    return FilterDatePeriod.ThisMonth;
                case Resource.Id.menuDateNow:
                    return FilterDatePeriod.UntilNow;
                case Resource.Id.menuDateRealTime:
                    return FilterDatePeriod.RealTimeData;
                case Resource.Id.menuDatePendingThisday:
                    return FilterDatePeriod.Today;
                case Resource.Id.menuDatePendingCompleted:
                    return FilterDatePeriod.ThisWeek;
                case Resource.Id.menuDatePendingOldActivities:
                    return FilterDatePeriod.ThisMonth;
                case Resource.Id.menuDateSelect:
                    return FilterDatePeriod.SelectedDate;
                default:
                    return FilterDatePeriod.None;
            }
        }
    }
}
