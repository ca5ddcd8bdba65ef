/*
 * Shows the current user's past scheduled activities for a chosen date range as a paged list, 25
 * per page. The list can be filtered by a word, by priority and by selected rides or categories,
 * and sorted by one column at a time. OnCreate builds the date selector, the collapsible filter
 * panel and its confirm and reset buttons, then loads the first page. Date, filter, sort and
 * paging changes all run RefreshData through UILockManager, which reads the shared filter and sort
 * fields and rebuilds the list view from scratch. Category picking and activity details open child
 * activities for a result, and OnActivityResult handles what they return.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using AndroidX.AppCompat.App;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net.Wifi;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using SQLite;
using Briteria.UIEntities.Entities;
using Briteria.Common;
using Briteria.Storage.Repositories;
using Briteria.Logger;
using Briteria.DataLogic;
using Briteria.UIEntities.Enums;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Utils;

namespace Briteria.UserInterface.Pages
{
    [Activity(Label = "History Activities", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]
    class HistoryActivities : UActivity
    {
        /// <summary>
        /// Tells RefreshData how to set the page position. FullRefresh recounts the matches and
        /// goes to page 0. RefreshAfterSorting goes to page 0 but keeps the last count. The two
        /// move modes shift _currentPage by one.
        /// </summary>
        private enum RefreshMode
        {
            FullRefresh = 0,
            RefreshAfterSorting,
            MoveToNextPage,
            MoveToPreviousPage
        }

        private UGen_SelectDate _selectDateView = null;
        private UGen_FilterActivities _filterView = null;
        private LinearLayout _filterBackgroundView = null;
        private UGen_ListItemButton _selectSubjectView = null;
        private LinearLayout _listView = null;
        private string _activityName = null;
        /// <summary>
        /// Priority filter passed to the repository. It stays empty until the filter is confirmed,
        /// then holds one entry per checked box. Reset clears it again.
        /// </summary>
        private List<ActivityUrgency> _activityPriorities = null;
        /// <summary>
        /// Ride and category ids sent to SelectCategories so it can preselect them.
        /// OnActivityResult replaces both lists with the arrays it returns.
        /// </summary>
        private List<int> _selectedRideIds = new List<int>();
        private List<int> _selectedCategoryIds = new List<int>();
        /// <summary>
        /// Gates the border and visibility changes in RefreshData.
        /// </summary>
        private bool _activitiesFoundButtonIsClick = false;
        private List<ScheduledActivityEx> _pageActivities = null;
        /// <summary>
        /// At most one of the three sort modes is non-None after a header click. RefreshData checks
        /// them in the order date, priority, category. The first load sorts by execution date
        /// ascending.
        /// </summary>
        private SortingMode _executionDateSortingMode = SortingMode.Up;
        private SortingMode _prioritySortingMode = SortingMode.None;
        private SortingMode _categorySortingMode = SortingMode.None;
		/// <summary>
		/// _totalElements and _totalPages change only on a FullRefresh. _currentPage is zero-based.
		/// </summary>
		private int _totalPages;
		private int _currentPage;
		private int _totalElements;

        protected override int TopLayoutResourceId() => Resource.Id.layoutHistoryActivities_top;

        protected override void UpdateDateTimeDisplay()
        {
            // Pushes the stored range into the selector control.
            _selectDateView.SetDate(_startTime, _endTime);
        }

        protected override void OnStartDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            base.OnStartDateSet(sender, e);

			// The start date is only stored here. The end-date picker opens next, and the list is
			// refreshed only once the end date is set.
			_startTime = e.Date;
			_selectDateView.callEndDate();
		}

        protected override void OnEndDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            base.OnEndDateSet(sender, e);

            _endTime = e.Date;
            // RefreshData reads the range from _selectDateView.StartDate/EndDate, not from
            // _startTime/_endTime, so the selector must be updated before the refresh. The refresh
            // task is handed to UILockManager without awaiting it.
            _selectDateView.SetDate(_startTime, _endTime);

            UILockManager.Execute(RefreshData());
		}

        public override void OnBack(string previousPage = null)
        {
            // Returns Canceled with the page to go back to, which is the given one or else the
            // PreviousPage this screen was opened with, plus a left-to-right transition code, then
            // closes.
            var resultIntent = new Intent();
            resultIntent.PutExtra("PreviousPage", previousPage ?? Intent.GetStringExtra("PreviousPage"));
            resultIntent.PutExtra("Transition", (int)RRConstants.Transition.LeftToRight);
            SetResult(Result.Canceled, resultIntent);
            Finish();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Points the app's broadcast receiver at this activity each time it comes to the
            // foreground.
            AppServices.Broadcast.UpdateReceiverContext(this);

            RefreshNetworkStatus();
        }

        protected override async void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)Application).CurrentActivity = this;
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.LayoutHistoryActivities);
            FindViewById<LinearLayout>(Resource.Id.layoutHistoryActivities_body).SetBackgroundResource(Resource.Color.Background);
            // Init receives the navigation path that the caller passed in HistoryActivitiesPath.
            Init(Intent.GetStringArrayListExtra("HistoryActivitiesPath").ToList());

            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
            _pageActivities = new List<ScheduledActivityEx>();

            // Start and end both begin at today, so the first load covers a single day.
            DateTime today = DateTime.Today;
            _selectDateView = new UGen_SelectDate(this);
            _selectDateView.Init(FindViewById<LinearLayout>(Resource.Id.layoutHistoryActivities_dateSelector), true);
            _selectDateView.SetPopupMenu(Resource.Menu.date_selector);
            _selectDateView.SetDate(today);
            _startTime = today;
            _endTime = today;

            // Tapping the period selector closes the filter panel. The handler attached to its
            // menu refreshes only if the selector reports that the period actually changed.
            FindViewById<LinearLayout>(Resource.Id.ViewSelectDateSelectPeriod).Click += delegate (object sender, EventArgs arg)
            {
                _selectDateView.SelectPeriodPopupMenu.MenuItemClick += async (o, args) =>
                {
                    if (_selectDateView.SelectedPeriodChanged)
                    {
                        await UILockManager.Execute(RefreshData());
                    }
                };
                CloseFilterSection();
            };

            _filterView = new UGen_FilterActivities(this);
            _filterView.Init(FindViewById<LinearLayout>(Resource.Id.layoutHistoryActivities_filter), true);
            _filterView.SetLogoImage(Resource.Drawable.Ind_Search_DarkGrey_25x25);
            _filterView.SetImageArrow(Resource.Drawable.Ind_ArrowDown);
            _filterView.SetTextStyleBody(Resource.Style.TextBody_Bold);
            _filterView.SetBody(AppResources.CommonActivities_filter_title, null);
            _filterView.SetSeparatorSize(0, 0);
            _filterView.SetPadding(4, 4, 4, 0);

            _filterBackgroundView = FindViewById<LinearLayout>(Resource.Id.layoutHistoryActivities_filterBackground);
            _filterBackgroundView.Visibility = ViewStates.Gone;

            // Toggles the panel by the background view's visibility. Gone opens it and Visible
            // closes it.
            _filterView.View.Click += delegate (object sender, EventArgs arg) 
            {
                if (_filterBackgroundView.Visibility == ViewStates.Gone)
                {
                    OpenFilterSection();
                }
                else if (_filterBackgroundView.Visibility == ViewStates.Visible)
                {
                    CloseFilterSection();
                }
            };

            LinearLayout.LayoutParams viewParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

            _selectedRideIds = new List<int>();
            _selectedCategoryIds = new List<int>();
            _selectSubjectView = new UGen_ListItemButton(this);
            _selectSubjectView.Init(FindViewById<LinearLayout>(Resource.Id.layoutHistoryActivities_body), false);
            _selectSubjectView.SetImageArrow(Resource.Drawable.Ind_ArrowRight);
            _selectSubjectView.Set(AppResources.CommonActivities_select_category_body, AppResources.CommonActivities_select_category_title, true);
            _selectSubjectView.SetSeparatorSize(0, 0);
            _selectSubjectView.View.Click += selectSubjectButton_Click;
            FindViewById<LinearLayout>(Resource.Id.layoutHistoryActivities_body).AddView(_selectSubjectView.View, viewParams);

            _activityName = string.Empty;
            var activityNameText = new UGen_EditText(ApplicationContext);
            activityNameText.Init(FindViewById<LinearLayout>(Resource.Id.layoutHistoryActivities_body), false);
            activityNameText.Set(AppResources.CommonActivities_filter_by_word_title, AppResources.CommonActivities_filter_by_word_body, string.Empty);
            // The separator is offset by 3/8 of the screen width. For example, a WidthScreen of
            // 1080 gives 405.
            activityNameText.SetSeparatorSize(1, 3 * WidthScreen / 8f);
            FindViewById<LinearLayout>(Resource.Id.layoutHistoryActivities_body).AddView(activityNameText.View, viewParams);

            _activityPriorities = new List<ActivityUrgency>();
            // A 1x3 checkbox row with columns high, medium and low. All three start checked, and
            // MinSelectedChecked is set to 1.
            var priorityView = new UGen_TableCheckBox(ApplicationContext);
            priorityView.Init(FindViewById<LinearLayout>(Resource.Id.layoutHistoryActivities_body), false);
            priorityView.SetTableSize(1, 3, true);
            priorityView.SetElement(0, 0, AppResources.CommonActivities_priority_title, AppResources.CommonActivities_priority_high, Resource.Drawable.Priority_High_30x30, true);
            priorityView.SetElement(0, 1, string.Empty, AppResources.CommonActivities_priority_medium, Resource.Drawable.Priority_Medium_30x30, true);
            priorityView.SetElement(0, 2, string.Empty, AppResources.CommonActivities_priority_low, Resource.Drawable.Priority_Low_30x30, true);
            priorityView.MinSelectedChecked = 1;
            priorityView.SetSeparatorSize(1, 3 * WidthScreen / 8f);
            FindViewById<LinearLayout>(Resource.Id.layoutHistoryActivities_body).AddView(priorityView.View, viewParams);

            var groupButtons = new UGen_GroupButtons(ApplicationContext);
            groupButtons.Init(FindViewById<LinearLayout>(Resource.Id.layoutHistoryActivities_body), true);
            groupButtons.SetNumberCols(2);

            Button filterConfirmButton = new Button(this);
            filterConfirmButton.Text = AppResources.ButtonGeneric_confirm;
            // Confirm copies the panel's inputs into the filter fields, then closes the panel and
            // runs a full refresh, so the match count and page count are recomputed.
            filterConfirmButton.Click += async delegate (object sender, EventArgs arg)
            {
                _filterView.FilterActivated();

                // The word filter is read only here. Text typed into the box has no effect until
                // confirm is pressed.
                _activityName = activityNameText.GetBody();
                _activityPriorities.Clear();
                // Columns map 0 to Emergency, 1 to Urgent and 2 to Ordinary. A box adds its value
                // only when GetChechBox returns true.
                if (priorityView.GetChechBox(0, 0) == true)
                {
                    _activityPriorities.Add(ActivityUrgency.Emergency);
                }
                if (priorityView.GetChechBox(0, 1) == true)
                {
                    _activityPriorities.Add(ActivityUrgency.Urgent);
                }
                if (priorityView.GetChechBox(0, 2) == true)
                {
                    _activityPriorities.Add(ActivityUrgency.Ordinary);
                }

                CloseFilterSection();
                await UILockManager.Execute(RefreshData());
            };
            groupButtons.Set(filterConfirmButton);

            Button filterDeactivateButton = new Button(this);
            filterDeactivateButton.Text = AppResources.ButtonGeneric_reset_default;
            // Reset restores the panel's defaults: empty word box, all three priorities checked,
            // default subject label. It sets the fields to a null name, an empty priority list and
            // no ride or category ids, then runs a full refresh.
            filterDeactivateButton.Click += async delegate (object sender, EventArgs arg)
            {
                _filterView.FilterDeactivated();

                activityNameText.Set(AppResources.CommonActivities_filter_by_word_title, AppResources.CommonActivities_filter_by_word_body, string.Empty);
                // The starting value is an empty string, but reset sets null. Both values are
                // passed on unchanged to the repository.
                _activityName = null;

                _activityPriorities.Clear();
                priorityView.SetCheckBox(0, 0, true, true);
                priorityView.SetCheckBox(0, 1, true, true);
                priorityView.SetCheckBox(0, 2, true, true);
                priorityView.SetAllCheck();

                _selectSubjectView.Set(AppResources.CommonActivities_select_category_body, AppResources.CommonActivities_select_category_title, true);
                _selectedRideIds.Clear();
                _selectedCategoryIds.Clear();
                
                CloseFilterSection();

                await UILockManager.Execute(RefreshData());
            };
            groupButtons.Set(filterDeactivateButton);

            _listView = FindViewById<LinearLayout>(Resource.Id.layoutHistoryActivities_activities);
            _listView.Visibility = ViewStates.Visible;
            // The first load is awaited at the end of OnCreate, after every view it touches
            // exists.
            _activitiesFoundButtonIsClick = false;
            await UILockManager.Execute(RefreshData());
        }

        /// <summary>
        /// Opens SelectCategories with the current selection and both min and max items set to 0,
        /// using request code 0. The chosen ids and descriptions come back through
        /// OnActivityResult.
        /// </summary>
        void selectSubjectButton_Click(object sender, EventArgs e)
        {
            var intent = new Intent(this, typeof(SelectCategories));
            intent.PutExtra("PreviousPage", "HistoryActivities");
            intent.PutStringArrayListExtra("SelectSubject_Path", this.Intent.GetStringArrayListExtra("HistoryActivitiesPath"));
            intent.PutExtra("SelectSubject_MinSelectedItems", 0);
            intent.PutExtra("SelectSubject_MaxSelectedItems", 0);
            intent.PutExtra("SelectSubject_SelectedRideIds", _selectedRideIds.ToArray());
            intent.PutExtra("SelectSubject_SelectedCategoryIds", _selectedCategoryIds.ToArray());
            StartActivityForResult(intent, 0);
            OverridePendingTransition(Resource.Transition.slide_in, Resource.Transition.slide_out);
        }

        /// <summary>
        /// Every call opens a new async connection for the current user, works out the sort and
        /// page offset, loads one page of 25 rows, and redraws the header, rows and paging buttons.
        /// When the page is empty, only the count is updated.
        /// </summary>
        async Task RefreshData(RefreshMode mode = RefreshMode.FullRefresh)
        {
            _filterView.SetNumber_R(null);
            var conn = App.Storage.NewAsyncDbConnection(AppSettings.CurrentUser.UserId);
            var actDbRepo = new ActivityDbRepoAsync(conn);

			// The first non-None mode wins. If all three are None, the default ActivitySorting
			// value is used.
			ActivitySorting sorting = default(ActivitySorting);
            if (_executionDateSortingMode == SortingMode.Up)
            {
                sorting = ActivitySorting.ExecutionDateUp;
            }
            else if (_executionDateSortingMode == SortingMode.Down)
            {
                sorting = ActivitySorting.ExecutionDateDown;
            }
            else if (_prioritySortingMode == SortingMode.Up)
            {
                sorting = ActivitySorting.PriorityUp;
            }
            else if (_prioritySortingMode == SortingMode.Down)
            {
                sorting = ActivitySorting.PriorityDown;
            }
            else if (_categorySortingMode == SortingMode.Up)
            {
                sorting = ActivitySorting.CategoryUp;
            }
            else if (_categorySortingMode == SortingMode.Down)
            {
                sorting = ActivitySorting.CategoryDown;
            }

            var skip = 0;

            if (mode == RefreshMode.FullRefresh)
            {
                _currentPage = 0;
                // The upper bound is the midnight after the chosen end day, so when start and end
                // are the same day, the span runs from that day's midnight to the next.
                var count = await actDbRepo.GetHistoryScheduledActivitiesCount(AppSettings.CurrentUser.UserId, _selectDateView.StartDate.Date, _selectDateView.EndDate.Date.AddDays(1), _activityName, _activityPriorities, _selectedRideIds, _selectedCategoryIds);
                _totalElements = count;
                // Rounds up to whole pages. For example, 60 matches give 3 pages, 50 give 2, and 0
                // give 0.
                _totalPages = (int)Math.Ceiling(_totalElements / 25d);
            }
            else if (mode == RefreshMode.RefreshAfterSorting)
            {
                _currentPage = 0;
            }
            else if (mode == RefreshMode.MoveToNextPage)
            {
                // For example, moving from page 0 to page 1 gives skip = 25, so rows 26 to 50 are
                // loaded.
                _currentPage++;
                skip = _currentPage * 25;
            }
            else
            {
                // This branch covers only MoveToPreviousPage. Going from page 2 back to page 1
                // gives skip = 25.
                _currentPage--;
                skip = _currentPage * 25;
            }
            var activities = await actDbRepo.GetHistoryScheduledActivities(AppSettings.CurrentUser.UserId, _selectDateView.StartDate.Date, _selectDateView.EndDate.Date.AddDays(1), _activityName, _activityPriorities, _selectedRideIds, _selectedCategoryIds, sorting, skip, 25);
            _pageActivities = activities;

            // The filter header shows the total match count, not the size of this page. It was
            // cleared to null at the start of the refresh.
            _filterView.SetNumber_R(_totalElements);

            // The old header, rows and paging buttons are removed, so each refresh rebuilds
            // everything and handlers are attached to fresh views.
            _listView.RemoveAllViews();
            if (_pageActivities.Count > 0)
            {
                if (_activitiesFoundButtonIsClick)
				{
                    _filterView.SetBorder(Resource.Color.GreyLight1, 2, 2, 2, 0);
                    _listView.Visibility = ViewStates.Visible;
                }

                LinearLayout.LayoutParams viewParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

                // The header row shows the current arrow for each sortable column.
                var activityHeader = new UGen_ItemActivitySorting(this);
                activityHeader.Init(_listView, true);
                activityHeader.ShowStatus(false);

                activityHeader.SetExecutionDateSorting(_executionDateSortingMode);
                activityHeader.SetPrioritySorting(_prioritySortingMode);
                activityHeader.SetCategorySorting(_categorySortingMode);

                // A sort header click cycles its mode: None and Up go to Down, and Down goes to
                // Up. The other two modes are cleared, and the refresh returns to page 0 without
                // recounting, since filters are unchanged.
                FindViewById<ImageView>(Resource.Id.layoutHistoryActivities_activities_header_dateTimeSorting).Click += async delegate (object sender, EventArgs arg) 
                {
                    switch (_executionDateSortingMode)
                    {
                        case SortingMode.None: _executionDateSortingMode = SortingMode.Down; break;
                        case SortingMode.Up: _executionDateSortingMode = SortingMode.Down; break;
                        case SortingMode.Down: _executionDateSortingMode = SortingMode.Up; break;
                    }
                    _prioritySortingMode = SortingMode.None;
                    _categorySortingMode = SortingMode.None;
                    await UILockManager.Execute(RefreshData(RefreshMode.RefreshAfterSorting));
                };

                FindViewById<ImageView>(Resource.Id.layoutHistoryActivities_activities_header_prioritySorting).Click += async delegate (object sender, EventArgs arg)
                {
                    switch (_prioritySortingMode)
                    {
                        case SortingMode.None: _prioritySortingMode = SortingMode.Down; break;
                        case SortingMode.Up: _prioritySortingMode = SortingMode.Down; break;
                        case SortingMode.Down: _prioritySortingMode = SortingMode.Up; break;
                    }
                    _executionDateSortingMode = SortingMode.None;
                    _categorySortingMode = SortingMode.None;
                    await UILockManager.Execute(RefreshData(RefreshMode.RefreshAfterSorting));
                };

                FindViewById<LinearLayout>(Resource.Id.layoutHistoryActivities_activities_header_categorySorting).Click += async delegate (object sender, EventArgs arg)
                {
                    switch (_categorySortingMode)
                    {
                        case SortingMode.None: _categorySortingMode = SortingMode.Down; break;
                        case SortingMode.Up: _categorySortingMode = SortingMode.Down; break;
                        case SortingMode.Down: _categorySortingMode = SortingMode.Up; break;
                    }
                    _executionDateSortingMode = SortingMode.None;
                    _prioritySortingMode = SortingMode.None;
                    await UILockManager.Execute(RefreshData(RefreshMode.RefreshAfterSorting));
                };

                for (int index = 0; index < _pageActivities.Count; index++)
				{
					ScheduledActivityEx activity = _pageActivities[index];

                    var activityBody = new UGen_ItemActivity(this);
                    activityBody.Init(_listView, false);
                    activityBody.ShowStatus(false);
                    // Shows the ride name if there is one, otherwise the category description,
                    // otherwise an empty string.
                    string subject = "";
                    if (activity.Ride != null)
                    {
                        subject = activity.Ride.Name;
                    }
                    else if (activity.Category != null)
                    {
                        subject = activity.Category.Description;
                    }
                    activityBody.Set(activity.LocalStateLastModify, activity.UrgencyCode, subject, activity.ScheduledName);

                    // Odd indexes (1, 3, 5 and so on) get the alternate background, which stripes
                    // the rows.
                    if ((index % 2) != 0)
                    {
                        activityBody.SetBackgroundColor(Resource.Color.MainItemBackgroundInFocus, true);
                        activityBody.SetBackgroundColor(Resource.Color.Background, false);
                    }

                    _listView.AddView(activityBody.View, viewParams);
                    activityBody.View.Click += delegate (object sender, EventArgs arg)
                    {
                        // Finds the tapped row's position in the current page by id. The page's
                        // server ids, local id strings and that position go to the details screen
                        // so it can step through this page.
                        var position = _pageActivities.FindIndex(a => a.ScheduledActivityId == activity.ScheduledActivityId);

                        var actIntent = new Intent(this, typeof(HistoryActivityDetails));
                        actIntent.PutStringArrayListExtra("HistoryActivityDetailsPath", new List<string> { AppResources.CommonActivities_path });
                        var items = _pageActivities.Select(a => new ActivityListSupport { ScheduledActivityId = a.ScheduledActivityId, LocalScheduledActivityId = a.LocalScheduledActivityId }).ToList();
                        actIntent.PutExtra("ActivityListIds", items.Select(a => a.ScheduledActivityId).ToArray());
                        actIntent.PutExtra("ActivityListLocalIds", items.Select(a => a.LocalScheduledActivityIdStr).ToArray());
                        actIntent.PutExtra("ActivityListPosition", position);
                        actIntent.PutExtra("PreviousPage", "HistoryActivities");
                        StartActivityForResult(actIntent, 0);
                        OverridePendingTransition(Resource.Transition.slide_in, Resource.Transition.slide_out);
                    };

                    // The last row gets a closing bottom border and extra bottom padding.
                    if (index == (_pageActivities.Count - 1))
                    {
                        activityBody.SetBorder(Resource.Color.GreyLight1, 2, 0, 2, 2);
                        activityBody.SetBorderInner(Resource.Color.BorderItem, 0, 0, 0, 0);
                        activityBody.SetPadding(4, 0, 4, 8);
                    }
                }

                // Paging buttons appear only when there is more than one page.
                if (_totalPages > 1)
                {
                    var pagingButtons = new UGen_GroupButtons(ApplicationContext);
                    pagingButtons.Init(_listView, true);
                    pagingButtons.SetNumberCols(2);
                    if (_currentPage > 0 && _currentPage + 1 <= _totalPages)
                    {
                        Button previousPageButton = new Button(this);
                        // The label count is the number of rows before this page. For example,
                        // page 2 shows 50.
                        previousPageButton.Text = string.Format(AppResources.CommonActivities_previous_page, _currentPage * 25);
                        previousPageButton.Click += async delegate (object sender, EventArgs arg)
                        {
                            await UILockManager.Execute(RefreshData(RefreshMode.MoveToPreviousPage));
                        };
                        pagingButtons.Set(previousPageButton);
                    }

                    // Shown only when later pages remain. The label gives the rows after this
                    // page. For example, with 60 matches on page 0 it shows 60 - 25 = 35.
                    if (_currentPage + 1 < _totalPages)
                    {
                        Button nextPageButton = new Button(this);
                        nextPageButton.Text = string.Format(AppResources.CommonActivities_next_page, _totalElements - (_currentPage + 1) * 25);
                        nextPageButton.Click += async delegate (object sender, EventArgs arg)
                        {
                            await UILockManager.Execute(RefreshData(RefreshMode.MoveToNextPage));
                        };
                        pagingButtons.Set(nextPageButton);
                    }
                }
            }
            else if (_activitiesFoundButtonIsClick)
            {
                _filterView.SetBorder(Resource.Color.GreyLight1, 2, 2, 2, 2);
            }
        }

        /// <summary>
        /// Gives the filter header its expanded look, with a red arrow and no bottom border, and
        /// shows the panel.
        /// </summary>
        void OpenFilterSection()
		{
            _filterView.SetTextStyleBody(Resource.Style.TextBody_Bold_Red);
            _filterView.SetImageArrow(Resource.Drawable.Ind_ArrowUpRed);
            _filterView.SetPadding(4, 4, 4, 0);
            _filterView.SetBorder(Resource.Color.GreyLight1, 2, 2, 2, 0);
            _filterView.SetBorderInner(Resource.Color.BorderItem, 0, 0, 0, 0.5);
            _filterBackgroundView.Visibility = ViewStates.Visible;
            _filterView.SetTextStyleBody(Resource.Style.TextBody_Bold);
        }

        /// <summary>
        /// Returns the filter header to its collapsed look, with a down arrow and full border, and
        /// hides the panel.
        /// </summary>
        void CloseFilterSection()
		{
            _filterView.SetTextStyleBody(Resource.Style.TextBody_Bold);
            _filterView.SetImageArrow(Resource.Drawable.Ind_ArrowDown);
            _filterView.SetPadding(4, 4, 4, 4);
            _filterView.SetBorder(Resource.Color.BorderItem, 0.5);
            _filterView.SetBorderInner(Resource.Color.BorderItem, 0, 0, 0, 0);
            _filterBackgroundView.Visibility = ViewStates.Gone;
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Any Ok result is read as a SelectCategories reply. Its ride ids, category ids and
            // descriptions replace the current subject filter. The list is not refreshed until the
            // filter is confirmed.
            if (resultCode == Result.Ok)
            {
                _selectedRideIds = data.GetIntArrayExtra("SelectSubject_SelectedRideIds").ToList();
                _selectedCategoryIds = data.GetIntArrayExtra("SelectSubject_SelectedCategoryIds").ToList();

                IList<String> items = data.GetStringArrayListExtra("SelectSubject_SelectedDescriptions");

                if (items.Count == 0)
                {
                    _selectSubjectView.Set(AppResources.CommonActivities_select_category_body, AppResources.CommonActivities_select_category_title, true);
                }
                else
                {
                    // One description uses the single format and two or more use the multi format,
                    // each with the count. The body lists the descriptions separated by commas.
                    _selectSubjectView.Set(null, string.Format(items.Count > 1 ? AppResources.CommonActivities_category_selected_multi : AppResources.CommonActivities_category_selected_single, items.Count), true);
                    _selectSubjectView.SetBody(string.Join(", ", items), null);
                }
            }

            // A Transition extra plays the returned animation. If the child reports MainMenu as
            // PreviousPage, this screen also backs out toward the main menu.
            if (data != null)
            {
                if (data.HasExtra("Transition"))
                {
                    GuiHelper.ExecuteTransition(this, data);

                    if (string.Equals(data.GetStringExtra("PreviousPage"), "MainMenu", StringComparison.InvariantCultureIgnoreCase))
                    {
                        OnBack("MainMenu");
                    }
                }
                else if (data.HasExtra("TransitionForNextPage"))
                {
                    // TransitionForNextPage reopens the details screen with the same page list, at
                    // the position the child sent back (0 if missing).
                    var actIntent = new Intent(this, typeof(HistoryActivityDetails));
                    actIntent.PutStringArrayListExtra("HistoryActivityDetailsPath", new List<string> { AppResources.CommonActivities_path });

                    var items = _pageActivities.Select(a => new ActivityListSupport { ScheduledActivityId = a.ScheduledActivityId, LocalScheduledActivityId = a.LocalScheduledActivityId }).ToList();

                    actIntent.PutExtra("ActivityListIds", items.Select(a => a.ScheduledActivityId).ToArray());
                    actIntent.PutExtra("ActivityListLocalIds", items.Select(a => a.LocalScheduledActivityIdStr).ToArray());
                    actIntent.PutExtra("ActivityListPosition", data.GetIntExtra("ActivityListPosition", 0));
                    actIntent.PutExtra("PreviousPage", "HistoryActivities");
                    StartActivityForResult(actIntent, 0);
                    GuiHelper.ExecuteTransition(this, data);
                }
            }
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                // The back key sends a Canceled result and finishes, then the base handler still
                // runs.
                OnBack();
            }
            return base.OnKeyDown(keyCode, e);
        }

        public override void Activity_OnBusy(object sender, PropertyChangedEventArgs args)
        {
            // Reacts only to changes of UILockManager.IsBusy. A wait dialog is shown while busy,
            // and any error message is reported when it clears.
            if (args.PropertyName == nameof(UILockManager.IsBusy))
            {
                if (UILockManager.IsBusy)
                {
                    PresentationManager.ShowWaitDialog(this, AppResources.Msg_Generic_busy, AppResources.Msg_Generic_please_wait, false);
                }
                else
                {
                    PresentationManager.HideWaitDialog();

                    var errorMessage = UILockManager.ErrorMessage;
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        // A failure to log is swallowed so that the toast below still shows the
                        // error.
                        try
                        {
                            Logger.Logger.Default.Log($"Activity pending - UILocker Error Message {errorMessage}", new Exception(errorMessage));
                        }
                        catch (Exception)
                        {
                            //nothing to do
                        }
                        Toast.MakeText(this, errorMessage, ToastLength.Long).Show();
                    }
                }
            }
        }
    }
}
