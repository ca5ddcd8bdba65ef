/*
 * Shows a filterable, sortable list of scheduled activities fetched from the server, and opens a
 * tapped activity on a new, execute or details page depending on its state. OnCreate builds the
 * state tabs, the date control and the filter panel, then loads the list once. Any change to tabs,
 * dates or filters calls UpdateActivitiesFromServer, which sends every current filter value to the
 * repository, refills scheduledActivitiesFilteredOnServer and calls RefreshUI to rebuild the rows.
 * Sort header clicks reorder that same list and call RefreshUI again. The page shares state with
 * its child pages through Storage: the current activity, the id and state of each row by position,
 * the cached category/ride list and a reload flag. OnActivityResult reads a child's answer to
 * apply a subject selection, unwind further, reload, or open the neighbouring activity.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Briteria.BusinessLogic;
using Briteria.DataBuffer;
using Briteria.UserInterface.UserControls;
using Briteria.UIEntities.Entities;
using Briteria.UIEntities.Entities.Enum;
using Briteria.Utils;
using rides.protocol;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briteria.UserInterface.Pages
{
    using Storage = Briteria.DataBuffer.Storage;
    using Common = Briteria.DataBuffer.Common;

    /// <summary>
    /// Page class. Its filter and sort state lives in instance fields, and the repository calls go
    /// through UILockManager, whose busy changes reach Activity_OnBusy.
    /// </summary>
    [Activity(Label = "Pending Activities", Icon = "@drawable/BriteriaLogo", Theme = "@style/Theme.NoTitle")]
    class ActivitiesPending : UActivity
    {
        /// <summary>
        /// State tabs. Their three checked flags are sent with every list request, and because
        /// MutualExclusionChecked is turned off any combination of them can be on.
        /// </summary>
        UGen_TabButton _TabButton;

        //FILTER
        List<Java.Lang.Integer> _SelectSubjects = null;
        /// <summary>
        /// Ride and category ids returned by the selection page. Both are sent with every list
        /// request and handed back to the selection page so it opens with the current choice. Reset
        /// empties them.
        /// </summary>
        List<Int32> _SelectedRideIds = new List<Int32>();
        List<Int32> _SelectedCategoryIds = new List<Int32>();
        /// <summary>
        /// Word filter. It is an empty string after creation, the edit text after Confirm and null
        /// after Reset, and it is passed to the request unchanged in each case.
        /// </summary>
        String _FilterByWord = null;
        /// <summary>
        /// Priorities rebuilt from the checkboxes on Confirm and emptied on Reset.
        /// </summary>
        List<UrgencyCode> _activityPriority = null;
        /// <summary>
        /// This flag and the next one stay null throughout this class and go to the list request as
        /// they are.
        /// </summary>
        Boolean? _activitySpecialTools = null;
        Boolean? _activitySpareParts = null;

        //FILTER
        Boolean? IsStatusSortingDesc = null;
        /// <summary>
        /// Sort direction flags, together with IsStatusSortingDesc above: null means that column is
        /// not the active sort, false means ascending and true means descending. A header click
        /// clears the other three, so after a click only one flag is set.
        /// </summary>
        Boolean? IsDateSortingDesc = null;
        Boolean? IsPrioritySortingDesc = null;
        Boolean? IsCategorySortingDesc = null;
        /// <summary>
        /// Ensures the sort header click handlers are attached only once, even though RefreshUI
        /// runs many times. Without it each refresh would add another handler, and one tap would
        /// sort, and refresh, several times.
        /// </summary>
        Boolean _SortingButtonsSubscribed = false;

        //FILTER
        Boolean _ActivitiesFoundButtonIsClick = false;

        //UPDATE
        Boolean _WaitUpdate = false;
        /// <summary>
        /// Last server result in its current display order. Sorting replaces this reference with a
        /// new list, so code holding an older reference does not see later sorts.
        /// </summary>
        List<ScheduledActivity> scheduledActivitiesFilteredOnServer = new List<ScheduledActivity>();




        /// <summary>
        /// Date control. Its StartDate and EndDate form the range read by every list request.
        /// </summary>
        UGen_SelectDate _ActivitiesPending_Date;


        /// <summary>
        /// Filter header. It shows the result count, and its look switches between the open and
        /// closed panel states.
        /// </summary>
        UGen_FilterActivities _ActivitiesPending_FilterButton;
        //FILTER
        LinearLayout _ActivitiesPending_FilterSectionBackground;
        LinearLayout _ActivitiesPending_FilterSection;
        //FILTER
        UGen_ListItemButton _SelectSubject;

        /// <summary>
        /// Header row of sort buttons. A new one is built inside the rows container on every
        /// refresh that has rows.
        /// </summary>
        UGen_ItemActivitySorting _ActivitiesPending_ListActivitiesFoundSorting;
        ListView _ActivitiesPending_ActivitiesFoundSection;
        /// <summary>
        /// Container that actually receives the activity rows and the sort header.
        /// </summary>
        LinearLayout _ActivitiesPending_ActivitiesFoundSection2;


        /// <summary>
        /// Tells the base page which view is the top bar.
        /// </summary>
        protected override Int32 TopLayoutResourceId()
        {
            return Resource.Id.UGen_TopButton;
        }


        /// <summary>
        /// Copies the base page's _startTime and _endTime into the date control. The list request
        /// reads the control's own StartDate and EndDate, not these fields.
        /// </summary>
        protected override void UpdateDateTimeDisplay()
        {
            _ActivitiesPending_Date.SetDate(_startTime, _endTime);
        }

        /// <summary>
        /// The base handler applies the picked date first, so the reload that follows sees the new
        /// start.
        /// </summary>
        protected override void OnStartDateSet(Object sender, DatePickerDialog.DateSetEventArgs e)
        {
            base.OnStartDateSet(sender, e);
            UpdateActivitiesFromServer();
        }

        /// <summary>
        /// Same order as for the start date: apply the end date, then reload.
        /// </summary>
        protected override void OnEndDateSet(Object sender, DatePickerDialog.DateSetEventArgs e)
        {
            base.OnEndDateSet(sender, e);
            UpdateActivitiesFromServer();
        }

        /// <summary>
        /// Sends a result back to the page that opened this one and closes it. PreviousPage is the
        /// explicit argument if one is given, otherwise the value this page was opened with, so a
        /// chain of pages can unwind step by step.
        /// </summary>
        public override void OnBack(String previousPage = null)
        {
            Intent exchangeData = new Intent();
            if (previousPage != null)
            {
                exchangeData.PutExtra("PreviousPage", previousPage);
            }
            else
            {
                // Forwards the caller's own PreviousPage extra when no explicit page is named.
                exchangeData.PutExtra("PreviousPage", Intent.GetStringExtra("PreviousPage"));
            }
            // Tells the receiving page which slide animation to play on return.
            exchangeData.PutExtra("Translation", "LeftToRight");
            // Result code 0 equals Android's RESULT_CANCELED, so a receiver that checks for OK
            // skips those branches but still reads these extras.
            SetResult(0, exchangeData);
            this.Finish();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Points the broadcast receiver at this page and refreshes the network status each
            // time the page comes to the front, including on return from a child page.
            AppServices.Broadcast.UpdateReceiverContext(this);
            this.RefreshNetworkStatus();
        }


        /// <summary>
        /// Builds the whole page in a fixed order: layout, header colours, path, tabs, date
        /// control, filter panel, result containers and reset sort flags, then the first load. The
        /// date control and the tab button must exist before UpdateActivitiesFromServer runs,
        /// because the request reads both.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)Application).CurrentActivity = this;
            base.OnCreate(bundle);

            // The layout must be set before any FindViewById call below.
            SetContentView(Resource.Layout.ActivitiesPending);

            LinearLayout ActivitiesPending_FilterButton = FindViewById<LinearLayout>(Resource.Id.ActivitiesPending_FilterButton);
            ActivitiesPending_FilterButton.SetBackgroundResource(Resource.Color.GRAY_Header);

            LinearLayout ActivitiesPending_FilterSectionScrollView = FindViewById<LinearLayout>(Resource.Id.ActivitiesPending_FilterSection2);
            ActivitiesPending_FilterSectionScrollView.SetBackgroundResource(Resource.Color.GRAY_WhiteInput_not_Enabled);

            // The starting intent must carry the ActivitiesPendingPath extra, because ToList on a
            // missing list throws.
            Init(Intent.GetStringArrayListExtra("ActivitiesPendingPath").ToList());

            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            RequestedOrientation = ScreenOrientation.Portrait;

            //Misc
            DataBuffer.Storage.ClearSelectedCategoryRide();
            // Starts from an empty result so RefreshUI has a non-null list to work with.
            scheduledActivitiesFilteredOnServer = new List<ScheduledActivity>();

            //TAB BUTTON
            _TabButton = new UGen_TabButton(this);
            _TabButton.Init(FindViewById<LinearLayout>(Resource.Id.ActivitiesPending_FilterButton));
            _TabButton.SetButton1(Resource.Drawable.Stato1, "TO DO");
            _TabButton.SetButton2(Resource.Drawable.Stato2, "RUNNING");
            _TabButton.SetButton3(Resource.Drawable.Stato3, "PAUSE");
            // Lets several state tabs be checked at the same time.
            _TabButton.MutualExclusionChecked = false;

            //TAB
            LinearLayout TabButton1 = _TabButton._View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_Button1);
            // Reloads unless button 1 is checked while buttons 2 and 3 are both unchecked. For
            // example, with only RUNNING checked, checking TO DO as well reloads; with nothing
            // else checked, checking TO DO alone does not.
            TabButton1.Click += (s, arg) =>
            {
                if (_TabButton.Button1IsClick && (_TabButton.Button2IsClick || _TabButton.Button3IsClick))
                {
                    CloseActivitiesFoundSection();
                    UpdateActivitiesFromServer();
                }
                else if (!_TabButton.Button1IsClick)
                {
                    CloseActivitiesFoundSection();
                    UpdateActivitiesFromServer();
                }
            };


            LinearLayout TabButton2 = _TabButton._View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_Button2);
            // Same rule as the first tab: no reload only when button 2 is checked on its own.
            TabButton2.Click += (s, arg) =>
            {

                if (_TabButton.Button2IsClick && (_TabButton.Button1IsClick || _TabButton.Button3IsClick))
                {
                    CloseActivitiesFoundSection();
                    UpdateActivitiesFromServer();
                }
                else if (!_TabButton.Button2IsClick)
                {
                    CloseActivitiesFoundSection();
                    UpdateActivitiesFromServer();
                }
            };

            LinearLayout TabButton3 = _TabButton._View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_Button3);
            // Same rule again: no reload only when button 3 is checked on its own.
            TabButton3.Click += (s, arg) =>
            {

                if (_TabButton.Button3IsClick && (_TabButton.Button1IsClick || _TabButton.Button2IsClick))
                {
                    CloseActivitiesFoundSection();
                    UpdateActivitiesFromServer();
                }
                else if (!_TabButton.Button3IsClick)
                {
                    CloseActivitiesFoundSection();
                    UpdateActivitiesFromServer();
                }
            };


            //SELECT DATE SECTION
            _ActivitiesPending_Date = new UGen_SelectDate(this);
            _ActivitiesPending_Date.Init(FindViewById<LinearLayout>(Resource.Id.ActivitiesPending_SelectDateSection));
            // Shows today in the control before the range is set explicitly below.
            _ActivitiesPending_Date.SetDate(DateTime.Today);
            _ActivitiesPending_Date.SetPopupMenu(Resource.Menu.select_date_pending_menu);
            // The default range runs from the earliest possible date up to tomorrow at midnight,
            // so everything scheduled up to the end of today is included.
            _ActivitiesPending_Date.StartDate = DateTime.MinValue;
            _ActivitiesPending_Date.EndDate = DateTime.Today.AddDays(1);
            _ActivitiesPending_Date.IsActivityPending = true;

            // Keeps the base page's fields equal to the control's range, since
            // UpdateDateTimeDisplay reads these fields while the request reads the control.
            _startTime = DateTime.MinValue;
            _endTime = DateTime.Today.AddDays(1);


            LinearLayout ActivitiesPending_CalendarMenu = FindViewById<LinearLayout>(Resource.Id.ViewSelectDateSelectPeriod); // its click (after the control's) has the popup
            ActivitiesPending_CalendarMenu.Click += (s, arg) =>
            {

                // Each click on the calendar area attaches another handler to the control's popup
                // menu. A reload happens only when the control reports that the period changed.
                _ActivitiesPending_Date.SelectPeriodPopupMenu.MenuItemClick += (s1, arg1) =>
                {
                    if (_ActivitiesPending_Date.SelectedPeriodChanged == true)
                    {
                        CloseActivitiesFoundSection();
                        UpdateActivitiesFromServer();
                    }
                };

                // Hides the filter panel whenever the calendar menu is used.
                CloseFilterSection();
            };

            //FILTER
            _ActivitiesPending_FilterButton = new UGen_FilterActivities(this);
            _ActivitiesPending_FilterButton.Init(FindViewById<LinearLayout>(Resource.Id.ActivitiesPending_FilterSection));
            // Starts with the inactive filter look; Confirm switches it on and Reset switches it
            // off.
            _ActivitiesPending_FilterButton.FilterDeactivated();
            _ActivitiesPending_FilterButton.SetImageArrow(Resource.Drawable.FrecciaDestra_White);
            _ActivitiesPending_FilterButton.SetTextStyleBody(Resource.Style.FilterTitle);
            _ActivitiesPending_FilterButton.SetBody("Filter activities by:");
            _ActivitiesPending_FilterButton.SetSeparatorSize(0, 0);

            _ActivitiesPending_FilterSectionBackground = FindViewById<LinearLayout>(Resource.Id.ActivitiesPending_FilterSectionBackground);
            // Panel hidden at start. The filter button's click reads this visibility to decide
            // whether to open or close it.
            _ActivitiesPending_FilterSectionBackground.Visibility = ViewStates.Gone;

            LinearLayout FilterButton = (LinearLayout)_ActivitiesPending_FilterButton._View;
            FilterButton.Click += (s, arg) =>
            {

                // Toggles the panel: Gone opens it and Visible closes it; any other visibility
                // does nothing.
                if (_ActivitiesPending_FilterSectionBackground.Visibility == ViewStates.Gone)
                {
                    OpenFilterSection();

                    CloseActivitiesFoundSection();
                }
                else if (_ActivitiesPending_FilterSectionBackground.Visibility == ViewStates.Visible)
                {
                    CloseFilterSection();
                }
            };


            LinearLayout.LayoutParams parameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);

            //FILTER GROUP
            _SelectSubjects = new List<Java.Lang.Integer>();

            _SelectSubject = new UGen_ListItemButton(this);
            _SelectSubject.Init(FindViewById<LinearLayout>(Resource.Id.ActivitiesPending_FilterSection2), false);
            _SelectSubject.SetImageArrow(Resource.Drawable.FrecciaDestra_Blue);
            // Shows ALL until a selection comes back.
            _SelectSubject.Set("ALL", "CATEGORY/RIDE:", true);
            _SelectSubject.SetSeparatorSize(0, 0);

            LinearLayout _SelectSubjectButton = (LinearLayout)_SelectSubject._View;
            // Opens the selection page; its answer arrives in OnActivityResult.
            _SelectSubjectButton.Click += this._SelectSubjectButton_Click;
            FindViewById<LinearLayout>(Resource.Id.ActivitiesPending_FilterSection2).AddView(_SelectSubject._View, parameters);


            // Empty string until the first Confirm or Reset.
            _FilterByWord = String.Empty;
            UGen_EditText _Name = new UGen_EditText(this.ApplicationContext);

            _Name.Init(FindViewById<LinearLayout>(Resource.Id.ActivitiesPending_FilterSection2), false);
            _Name.Set("FILTER by WORD:", "filter by words inside database", String.Empty);
            // The second size is three eighths of the screen width, for example 1080 pixels give
            // 3240 / 8 = 405.
            _Name.SetSeparatorSize(1, (3 * WidthScreen) / 8);
            FindViewById<LinearLayout>(Resource.Id.ActivitiesPending_FilterSection2).AddView(_Name._View, parameters);


            _activityPriority = new List<UrgencyCode>();

            UGen_TableCheckBox _Priority = new UGen_TableCheckBox(this.ApplicationContext);
            _Priority.Init(FindViewById<LinearLayout>(Resource.Id.ActivitiesPending_FilterSection2), false);
            // One row of three priority checkboxes: High, Medium and Low.
            _Priority.SetTableSize(1, 3, true);
            _Priority.SetElement(0, 0, "PRIORITY", "High", Resource.Drawable.PriorityAlta, true);
            _Priority.SetElement(0, 1, String.Empty, "Medium", Resource.Drawable.PriorityMedia, true);
            _Priority.SetElement(0, 2, String.Empty, "Low", Resource.Drawable.PriorityBassa, true);
            _Priority.MinSelectedChecked = 1;
            _Priority.SetSeparatorSize(1, (3 * WidthScreen) / 8);
            FindViewById<LinearLayout>(Resource.Id.ActivitiesPending_FilterSection2).AddView(_Priority._View, parameters);


            UGen_GroupButtons ButtonSection = new UGen_GroupButtons(this.ApplicationContext);
            ButtonSection.Init(FindViewById<LinearLayout>(Resource.Id.ActivitiesPending_FilterSection2));
            ButtonSection.SetNumberCols(2);

            Button ButtonConfirm = new Button(this);
            ButtonConfirm.Text = "Confirm";
            // Applies the panel's values: the word, the active filter look and the priorities,
            // then closes the panel and reloads.
            ButtonConfirm.Click += delegate
            {
                _FilterByWord = _Name.GetBody();
                _ActivitiesPending_FilterButton.FilterActivated();

                _activityPriority.Clear();
                // Maps each checked column to an urgency id that counts down from the number of
                // ConstActivityUrgency names. With three names, column 0 (High) gives id 3, column
                // 1 gives 2 and column 2 (Low) gives 1.
                for (Int32 i = 0; i < Enum.GetNames(typeof(ConstActivityUrgency)).Length; i++)
                {
                    // An unchecked or unset box, false or null, adds nothing.
                    Boolean? resBool = _Priority.GetChechBox(0, i);
                    if (resBool == true)
                    {
                        _activityPriority.Add(new UrgencyCode()
                        {
                            UrgencyCodeId = (Enum.GetNames(typeof(ConstActivityUrgency)).Length - i)
                        });
                    }
                }

                // Closes the panel before the reload so the result list is visible again.
                CloseFilterSection();

                UpdateActivitiesFromServer();
            };

            ButtonSection.Set(ButtonConfirm);

            Button ButtonInitialize = new Button(this);
            ButtonInitialize.Text = "Reset to default";
            // Returns every filter to its starting look and clears the shared category/ride
            // selection in Storage, then reloads.
            ButtonInitialize.Click += delegate
            {
                DataBuffer.Storage.ClearSelectedCategoryRide();

                // Emptied without re-adding the three checked priorities, so the next request
                // carries an empty priority list until Confirm rebuilds it.
                _activityPriority.Clear();

                _ActivitiesPending_FilterButton.FilterDeactivated();

                _Name.Set("FILTER by WORD:", "filter by words inside database", String.Empty);

                _SelectSubject.Set("ALL", "CATEGORY/RIDE:", true);
                _SelectSubjects.Clear();
                _SelectedRideIds.Clear();
                _SelectedCategoryIds.Clear();

                // Checks all three boxes again so the panel matches the default look.
                _Priority.SetCheckBox(0, 0, true, true);
                _Priority.SetCheckBox(0, 1, true, true);
                _Priority.SetCheckBox(0, 2, true, true);
                _Priority.SetAllCheck();

                // Null here, unlike the empty string set in OnCreate.
                _FilterByWord = null;

                CloseFilterSection();

                UpdateActivitiesFromServer();
            };

            ButtonSection.Set(ButtonInitialize);


            //FOUND ACTIVITIES


            _ActivitiesPending_ActivitiesFoundSection = FindViewById<ListView>(Resource.Id.UGen_ListView);
            _ActivitiesPending_ActivitiesFoundSection.Visibility = ViewStates.Visible;

            // Rows are added to this layout, not to the list view above.
            _ActivitiesPending_ActivitiesFoundSection2 = FindViewById<LinearLayout>(Resource.Id.ActivityTechnician_ActivitiesList_CommunicationSort);
            _ActivitiesPending_ActivitiesFoundSection2.Visibility = ViewStates.Visible;


            // All four sort flags start null, so the first RefreshUI with rows applies the default
            // order.
            _ActivitiesFoundButtonIsClick = false;
            IsStatusSortingDesc = null;
            IsDateSortingDesc = null;
            IsPrioritySortingDesc = null;
            IsCategorySortingDesc = null;


            // First load, using the default range and the tab states as set above.
            UpdateActivitiesFromServer();
        }

        /// <summary>
        /// Opens the category/ride selection page, loading and caching the category/ride list in
        /// Storage first if it is not there yet.
        /// </summary>
        private async void _SelectSubjectButton_Click(object sender, EventArgs e)
        {
            Intent exchangeData = new Intent(this, typeof(SelectSubject));
            // The path comes from the starting intent again, so that extra must still be present.
            exchangeData.PutStringArrayListExtra("SelectSubject_Path", Intent.GetStringArrayListExtra("ActivitiesPendingPath").ToList());
            exchangeData.PutExtra("PreviousPage", "ActivitiesPending");

            // Fetches the list only once per Storage lifetime. A null result leaves the cache
            // unset, and the next click tries again.
            if (Storage.IsCategoryRideListPresent() == false)
            {
                var categories = await UILockManager.Execute(RepoManager.CategoryRepository.GetCategoryRideList());
                if (categories != null)
                {
                    Storage.SetCategoryRideList(categories);
                }
            }

            // At least one item must be chosen, and at most as many as the cached list holds.
            exchangeData.PutExtra("SelectSubject_MinSelectedItems", 1);
            exchangeData.PutExtra("SelectSubject_MaxSelectedItems", Storage.GetCategoryRideList().Count);
            // Current ids go as arrays so the selection page opens with them preselected.
            exchangeData.PutExtra("SelectSubject_SelectedRideIds", _SelectedRideIds.ToArray());
            exchangeData.PutExtra("SelectSubject_SelectedCategoryIds", _SelectedCategoryIds.ToArray());
            // Request code 0 is shared with the activity pages; OnActivityResult tells the answers
            // apart by their extras, not by the code.
            StartActivityForResult(exchangeData, 0);
            OverridePendingTransition(Resource.Animation.SlideInRight, Resource.Animation.SlideOutRight);
        }

        //UPDATE UI
        private void RefreshUI()
        {
            // A null list leaves the screen as it is.
            if (scheduledActivitiesFilteredOnServer != null)
            {
                // Shows the number of results on the filter header.
                _ActivitiesPending_FilterButton.SetNumber_R(scheduledActivitiesFilteredOnServer.Count);

                // Rows and header are rebuilt from scratch on every call, so the current list
                // order is exactly what appears.
                _ActivitiesPending_ActivitiesFoundSection2.RemoveAllViews();
                // With an empty list no header or rows are drawn; only the border below may
                // change.
                if (scheduledActivitiesFilteredOnServer.Count != 0)
                {

                    if (_ActivitiesFoundButtonIsClick == true)
                    {
                        _ActivitiesPending_FilterButton.SetBorder(Resource.Color.GRAY_Header, 2, 2, 2, 0);
                        _ActivitiesPending_ActivitiesFoundSection2.Visibility = ViewStates.Visible;
                    }

                    //SORTING BUTTONS
                    //NO SORTED ACTIVITIES
                    _ActivitiesPending_ListActivitiesFoundSorting = new UGen_ItemActivitySorting(this);
                    _ActivitiesPending_ListActivitiesFoundSorting.Init(_ActivitiesPending_ActivitiesFoundSection2, true);

                    //DEFAULT + RELOAD
                    if (IsStatusSortingDesc == null && IsDateSortingDesc == null && IsPrioritySortingDesc == null && IsCategorySortingDesc == null) //DEFAULT SORTING
                    {
                        IsStatusSortingDesc = false;
                        scheduledActivitiesFilteredOnServer = scheduledActivitiesFilteredOnServer.OrderByDescending(activity => activity.ExecutionDate).ToList(); // Default Sorting
                    }


                    // Passes the one active direction to the header so it shows the matching
                    // button state.
                    if (IsStatusSortingDesc != null)
                    {
                        _ActivitiesPending_ListActivitiesFoundSorting.StatusSortingButtonClick(IsStatusSortingDesc);
                    }

                    if (IsDateSortingDesc != null)
                    {
                        _ActivitiesPending_ListActivitiesFoundSorting.DateSortingButtonClick(IsDateSortingDesc);
                    }

                    if (IsPrioritySortingDesc != null)
                    {
                        _ActivitiesPending_ListActivitiesFoundSorting.PrioritySortingButtonClick(IsPrioritySortingDesc);
                    }

                    if (IsCategorySortingDesc != null)
                    {
                        _ActivitiesPending_ListActivitiesFoundSorting.GroupSortingButtonClick(IsCategorySortingDesc);
                    }


                    //STATUS
                    if (!_SortingButtonsSubscribed)
                    {
                    // Set first so the block below runs once per page instance.
                    _SortingButtonsSubscribed = true;
                    ImageView _Pending_ActivitiesFoundSortingStatus = FindViewById<ImageView>(Resource.Id.ActivitiesPending_ActivitiesFound_SortingStatus);
                    _Pending_ActivitiesFoundSortingStatus.Click += (s, arg) =>
                   {
                       // Toggle: the first click gives ascending (null to false), the second
                       // descending, the third ascending again.
                       IsStatusSortingDesc = IsStatusSortingDesc == null ? false : !IsStatusSortingDesc;

                       // Clearing the other flags makes this column the only active sort.
                       IsDateSortingDesc = null;
                       IsPrioritySortingDesc = null;
                       IsCategorySortingDesc = null;

                       if (IsStatusSortingDesc == true)
                       {
                           // Ordering is by the numeric value of the state.
                           scheduledActivitiesFilteredOnServer = scheduledActivitiesFilteredOnServer.OrderByDescending(activity => activity.State).ToList();
                       }
                       else
                       {
                           scheduledActivitiesFilteredOnServer = scheduledActivitiesFilteredOnServer.OrderBy(activity => activity.State).ToList();
                       }

                       // Redraws with the new order. The handler block is skipped this time
                       // because the flag is already set.
                       RefreshUI();
                   };


                    //DATE
                    ImageView _Pending_ActivitiesFoundSortingDate = FindViewById<ImageView>(Resource.Id.ActivitiesPending_ActivitiesFound_SortingDate);
                    _Pending_ActivitiesFoundSortingDate.Click += (s, arg) =>
                    {
                        // Same toggle for the execution date: ascending first, then alternating.
                        IsDateSortingDesc = IsDateSortingDesc == null ? false : !IsDateSortingDesc;

                        IsStatusSortingDesc = null;
                        IsPrioritySortingDesc = null;
                        IsCategorySortingDesc = null;

                        if (IsDateSortingDesc == true)
                        {
                            scheduledActivitiesFilteredOnServer = scheduledActivitiesFilteredOnServer.OrderByDescending(activity => activity.ExecutionDate).ToList();
                        }
                        else
                        {
                            scheduledActivitiesFilteredOnServer = scheduledActivitiesFilteredOnServer.OrderBy(activity => activity.ExecutionDate).ToList();
                        }

                        RefreshUI();
                    };

                    //PRIORITY
                    ImageView _Pending_ActivitiesFoundSortingPriority = FindViewById<ImageView>(Resource.Id.ActivitiesPending_ActivitiesFound_SortingPriority);
                    _Pending_ActivitiesFoundSortingPriority.Click += (s, arg) =>
                    {
                        // Same toggle for priority. Sorting reads UrgencyCode.UrgencyCodeId, so
                        // every activity needs a non-null UrgencyCode.
                        IsPrioritySortingDesc = IsPrioritySortingDesc == null ? false : !IsPrioritySortingDesc;

                        IsStatusSortingDesc = null;
                        IsDateSortingDesc = null;
                        IsCategorySortingDesc = null;

                        if (IsPrioritySortingDesc == true)
                        {
                            scheduledActivitiesFilteredOnServer = scheduledActivitiesFilteredOnServer.OrderByDescending(activity => activity.UrgencyCode.UrgencyCodeId).ToList();
                        }
                        else
                        {
                            scheduledActivitiesFilteredOnServer = scheduledActivitiesFilteredOnServer.OrderBy(activity => activity.UrgencyCode.UrgencyCodeId).ToList();
                        }

                        RefreshUI();
                    };

                    //CATEGORY
                    LinearLayout _Pending_ActivitiesFoundSortingActivity = FindViewById<LinearLayout>(Resource.Id.ActivitiesPending_ActivitiesFound_SortingActivity);
                    _Pending_ActivitiesFoundSortingActivity.Click += (s, arg) =>
                    {
                        // Same toggle for the fourth column, which orders by the activity's short
                        // description rather than by ride or category name.
                        IsCategorySortingDesc = IsCategorySortingDesc == null ? false : !IsCategorySortingDesc;

                        IsStatusSortingDesc = null;
                        IsDateSortingDesc = null;
                        IsPrioritySortingDesc = null;

                        if (IsCategorySortingDesc == true)
                        {
                            // Strings are compared with the default string comparer, which is
                            // culture-sensitive.
                            scheduledActivitiesFilteredOnServer = scheduledActivitiesFilteredOnServer.OrderByDescending(activity => activity.ActivityShortDescr).ToList();
                        }
                        else
                        {
                            scheduledActivitiesFilteredOnServer = scheduledActivitiesFilteredOnServer.OrderBy(activity => activity.ActivityShortDescr).ToList();
                        }

                        RefreshUI();
                    };
                    }

                    //FOUND ACTIVITIES
                    List<KeyValuePair<Int32, Int32>> ListOfscheduledActivitiesFilteredOnServerIDAndStatus = new List<KeyValuePair<int, int>>();

                    // Placeholder. Since this branch has at least one activity, the loop replaces
                    // it with each row in turn, so after the loop it holds the last row.
                    UGen_ItemActivity _ActivitiesPending_ActivitiesFoundSectionElement = new UGen_ItemActivity(this);
                    LinearLayout.LayoutParams actionParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

                    // Alternates row shading: rows 1 and 3 keep the default background, while rows
                    // 2 and 4 get the two gray table colours.
                    Boolean changeBackgroundColor = true;
                    foreach (ScheduledActivity activity in scheduledActivitiesFilteredOnServer)
                    {
                        // Each pair's position equals the row's position, which OnActivityResult
                        // relies on when it looks up a neighbour by index.
                        ListOfscheduledActivitiesFilteredOnServerIDAndStatus.Add(new KeyValuePair<int, int>(activity.ScheduledActivityId, (Int32)activity.State));

                        _ActivitiesPending_ActivitiesFoundSectionElement = new UGen_ItemActivity(this);

                        _ActivitiesPending_ActivitiesFoundSectionElement.Init(_ActivitiesPending_ActivitiesFoundSection2, false);
                        _ActivitiesPending_ActivitiesFoundSectionElement.ShowStatus(true);


                        // States other than the three below leave the status image id at 0.
                        Int32 idActivityStatus = 0;
                        switch (activity.State)
                        {
                            case ActivityState.ToPerform:
                                idActivityStatus = Resource.Drawable.Stato1;
                                break;

                            case ActivityState.Running:
                                idActivityStatus = Resource.Drawable.Stato2;
                                break;

                            case ActivityState.Paused:
                                idActivityStatus = Resource.Drawable.Stato3;
                                break;
                        }


                        // A conflicted row gets the warning colour instead of shading, but the
                        // shading flag still flips, so stripes stay aligned with the row position.
                        if (activity.Conflicted == true)
                        {
                            _ActivitiesPending_ActivitiesFoundSectionElement.SetBackgroundColor(Resource.Color.MENU_WarningMessage, false);
                        }
                        else
                        {
                            if (changeBackgroundColor == false)
                            {
                                _ActivitiesPending_ActivitiesFoundSectionElement.SetBackgroundColor(Resource.Color.GRAY_TableBackground, true);
                                _ActivitiesPending_ActivitiesFoundSectionElement.SetBackgroundColor(Resource.Color.GRAY_TableBackground2, false);
                            }
                        }

                        // If both Ride and Category are set, the category call runs second and its
                        // text wins. If neither is set, Set is never called for that row.
                        if (activity.Ride != null)
                        {
                            _ActivitiesPending_ActivitiesFoundSectionElement.Set(idActivityStatus, activity.ExecutionDate, activity.UrgencyCode, activity.Ride.Name, activity.ActivityShortDescr);
                        }
                        if (activity.Category != null)
                        {
                            _ActivitiesPending_ActivitiesFoundSectionElement.Set(idActivityStatus, activity.ExecutionDate, activity.UrgencyCode, activity.Category.Description, activity.ActivityShortDescr);
                        }

                        changeBackgroundColor = !changeBackgroundColor;

                        // Each row is added in list order below the sort header.
                        _ActivitiesPending_ActivitiesFoundSection2.AddView(_ActivitiesPending_ActivitiesFoundSectionElement._View, actionParams);

                        LinearLayout ButtonItem = (LinearLayout)_ActivitiesPending_ActivitiesFoundSectionElement._View;
                        // Each foreach iteration has its own activity variable, so every row opens
                        // its own activity.
                        ButtonItem.Click += (s, arg) =>
                        {
                            OpenSelectedActivity(activity.ScheduledActivityId);
                        };
                    }
                    // Publishes the id/state pairs in display order for OnActivityResult and the
                    // child pages.
                    Storage.ScheduledActivityList = ListOfscheduledActivitiesFilteredOnServerIDAndStatus;

                    // Gives the last row the bottom border that closes the table.
                    _ActivitiesPending_ActivitiesFoundSectionElement.SetBorder(Resource.Color.GRAY_Header, 2, 0, 2, 2);
                    _ActivitiesPending_ActivitiesFoundSectionElement.SetBorderInner(Resource.Color.GRAY_TableLine, 0, 0, 0, 0);
                    _ActivitiesPending_ActivitiesFoundSectionElement.SetPadding(4, 0, 4, 8);
                }
                else
                {
                    if (_ActivitiesFoundButtonIsClick == true)
                    {
                        // With no results the header gets a full border of 1 dp on each side,
                        // converted to pixels.
                        _ActivitiesPending_FilterButton.SetBorder(Resource.Color.GRAY_Header, ConvertDpToPixels(1), ConvertDpToPixels(1), ConvertDpToPixels(1), ConvertDpToPixels(1));
                    }
                }
            }
        }

        /// <summary>
        /// Loads the tapped activity fresh from the server, stores it in
        /// Storage.CurrentScheduledActivity for the child page, and picks the page. A running
        /// activity entered by an operator goes to ActivityNew, any other running activity to
        /// ActivityExecute, and everything else, including a failed load, to ActivityDetails.
        /// </summary>
        private async void OpenSelectedActivity(Int32 activityID)
        {
            // Overwrites the shared current activity even when the load returns null.
            ScheduledActivity tempScheduledActivityId = await UILockManager.Execute(RepoManager.ScheduledActivityRepository.GetScheduledActivity(activityID));
            Storage.CurrentScheduledActivity = tempScheduledActivityId;

            List<Attachment> attachmentListTemp = new List<Attachment>();

            if (Storage.CurrentScheduledActivity != null && Storage.CurrentScheduledActivity.State == ActivityState.Running && Storage.CurrentScheduledActivity.ActivityInsertByOperator == true)
            {
                // Starts the new-activity page with an empty category/ride selection.
                Storage.SetSelectedCategoryRide(new List<CategoryRide>());

                Intent exchangeData = new Intent(this, typeof(ActivityNew));
                exchangeData.PutStringArrayListExtra("ActivityNewPath", new List<String> { "Activity" });

                // Finds the activity's row position. If no row matches, the position extra is
                // simply not added.
                for (Int32 i = 0; i < scheduledActivitiesFilteredOnServer.Count; i++)
                {
                    if (scheduledActivitiesFilteredOnServer[i].ScheduledActivityId == Storage.CurrentScheduledActivity.ScheduledActivityId)
                    {
                        exchangeData.PutExtra("ScheduledActivityListPosition", i);
                    }
                }

                // Additional information for a running activity is fetched before the page opens
                // and kept in Storage.
                Storage.CurrentRunningActivityAdditionalInformation = await UILockManager.Execute(RepoManager.ScheduledActivityRepository.GetRunningActivityAdditionalInformation(Storage.CurrentScheduledActivity.ActivityPartecipation));
                if (Storage.CurrentScheduledActivity != null)
                {
                    var attachments = await UILockManager.Execute(RepoManager.ActivityAttachmentRepository.GetAttachmentListFromScheduledActivity(Storage.CurrentScheduledActivity.ScheduledActivityId));
                    if (attachments != null)
                    {
                        attachmentListTemp = attachments;
                        // Counts attachments by content id into the extras this page expects. The
                        // files count groups several ids together.
                        exchangeData.PutExtra("AttachmentsImagesNumber", attachmentListTemp.Count(Attachments => Attachments.Content.ContentId == 4));
                        exchangeData.PutExtra("AttachmentsVideosNumber", attachmentListTemp.Count(Attachments => Attachments.Content.ContentId == 5));
                        exchangeData.PutExtra("AttachmentsFilesNumber", attachmentListTemp.Count(Attachments => Attachments.Content.ContentId == 6
                                                                                                       || Attachments.Content.ContentId == 3
                                                                                                       || Attachments.Content.ContentId == 2
                                                                                                       || Attachments.Content.ContentId == 1
                                                                                                       || Attachments.Content.ContentId == 0
                                                                                                       || Attachments.Content.ContentId == 8));
                        exchangeData.PutExtra("AttachmentsAudiosNumber", attachmentListTemp.Count(Attachments => Attachments.Content.ContentId == 7));
                    }
                }

                exchangeData.PutExtra("PreviousPage", "ActivitiesPending");
                StartActivityForResult(exchangeData, 0);
                OverridePendingTransition(Resource.Animation.SlideInRight, Resource.Animation.SlideOutRight);
            }

            else if (Storage.CurrentScheduledActivity != null && Storage.CurrentScheduledActivity.State == ActivityState.Running)
            {
                Intent exchangeData = new Intent(this, typeof(ActivityExecute));
                exchangeData.PutStringArrayListExtra("ActivityExecutePath", new List<String> { "Activity" });
                // Sends every row id in display order so the execute page can move between
                // activities.
                exchangeData.PutExtra("ActivityListIds", scheduledActivitiesFilteredOnServer.Select(a => a.ScheduledActivityId).ToArray());
                for (Int32 i = 0; i < scheduledActivitiesFilteredOnServer.Count; i++)
                {
                    if (scheduledActivitiesFilteredOnServer[i].ScheduledActivityId == Storage.CurrentScheduledActivity.ScheduledActivityId)
                    {
                        exchangeData.PutExtra("ScheduledActivityListPosition", i);
                        exchangeData.PutExtra("ActivityListPosition", i);
                    }
                }
                Storage.CurrentRunningActivityAdditionalInformation = await UILockManager.Execute(RepoManager.ScheduledActivityRepository.GetRunningActivityAdditionalInformation(Storage.CurrentScheduledActivity.ActivityPartecipation));

                if (Storage.CurrentScheduledActivity != null)
                {
                    var attachments = await UILockManager.Execute(RepoManager.ActivityAttachmentRepository.GetAttachmentListFromScheduledActivity(Storage.CurrentScheduledActivity.ScheduledActivityId));
                    if (attachments != null)
                    {
                        attachmentListTemp = attachments;
                        exchangeData.PutExtra("AttachmentsImagesNumber", attachmentListTemp.Count(Attachments => Attachments.Content.ContentId == 4));
                        exchangeData.PutExtra("AttachmentsVideosNumber", attachmentListTemp.Count(Attachments => Attachments.Content.ContentId == 5));
                        exchangeData.PutExtra("AttachmentsFilesNumber", attachmentListTemp.Count(Attachments => Attachments.Content.ContentId == 6
                                                                                                       || Attachments.Content.ContentId == 3
                                                                                                       || Attachments.Content.ContentId == 2
                                                                                                       || Attachments.Content.ContentId == 1
                                                                                                       || Attachments.Content.ContentId == 0
                                                                                                       || Attachments.Content.ContentId == 8));
                        exchangeData.PutExtra("AttachmentsAudiosNumber", attachmentListTemp.Count(Attachments => Attachments.Content.ContentId == 7));
                    }
                }
                // The execute page is told not to show the execute button; the details branch sets
                // it to true.
                exchangeData.PutExtra("AttachmentsUseExecuteButton", false);

                exchangeData.PutExtra("PreviousPage", "ActivitiesPending");
                StartActivityForResult(exchangeData, 0);
                OverridePendingTransition(Resource.Animation.SlideInRight, Resource.Animation.SlideOutRight);
            }

            else
            {
                Intent exchangeData = new Intent(this, typeof(ActivityDetails));
                exchangeData.PutStringArrayListExtra("ActivityDetailsPath", new List<String> { "Activity" });
                for (Int32 i = 0; i < scheduledActivitiesFilteredOnServer.Count; i++)
                {
                    // The null check is repeated here because this branch is also reached when the
                    // load failed.
                    if (Storage.CurrentScheduledActivity != null && scheduledActivitiesFilteredOnServer[i].ScheduledActivityId == Storage.CurrentScheduledActivity.ScheduledActivityId)
                    {
                        exchangeData.PutExtra("ScheduledActivityListPosition", i);
                    }
                }
                if (Storage.CurrentScheduledActivity != null)
                {
                    // Details attachments come from the activity, not the scheduled activity, and
                    // each content id gets its own count.
                    var attachments = await UILockManager.Execute(RepoManager.ActivityAttachmentRepository.GetAttachmentListFromActivity(Storage.CurrentScheduledActivity.ActivityId));
                    if (attachments != null)
                    {
                        attachmentListTemp = attachments;
                        exchangeData.PutExtra("AttachmentsManualsNumber", attachmentListTemp.Count(Attachments => Attachments.Content.ContentId == 1));
                        exchangeData.PutExtra("AttachmentsDrawingsNumber", attachmentListTemp.Count(Attachments => Attachments.Content.ContentId == 2));
                        exchangeData.PutExtra("AttachmentsDocumentsNumber", attachmentListTemp.Count(Attachments => Attachments.Content.ContentId == 3));
                        exchangeData.PutExtra("AttachmentsImagesNumber", attachmentListTemp.Count(Attachments => Attachments.Content.ContentId == 4));
                        exchangeData.PutExtra("AttachmentsVideosNumber", attachmentListTemp.Count(Attachments => Attachments.Content.ContentId == 5));
                        exchangeData.PutExtra("AttachmentsFilesNumber", attachmentListTemp.Count(Attachments => Attachments.Content.ContentId == 6));
                        exchangeData.PutExtra("AttachmentsAudiosNumber", attachmentListTemp.Count(Attachments => Attachments.Content.ContentId == 7));
                    }
                }
                exchangeData.PutExtra("AttachmentsUseExecuteButton", true);

                exchangeData.PutExtra("PreviousPage", "ActivitiesPending");
                StartActivityForResult(exchangeData, 0);
                OverridePendingTransition(Resource.Animation.SlideInRight, Resource.Animation.SlideOutRight);
            }
        }

        //ACTION
        private void OpenFilterSection()
        {
            // Open look: down arrow, padding and border without a bottom edge, so the header joins
            // the panel below it.
            _ActivitiesPending_FilterButton.SetTextStyleBody(Resource.Style.ActivityGroupTitle);
            _ActivitiesPending_FilterButton.SetImageArrow(Resource.Drawable.FrecciaDestraSotto_White);
            _ActivitiesPending_FilterButton.SetPadding(4, 4, 4, 0);
            _ActivitiesPending_FilterButton.SetBorder(Resource.Color.GRAY_Header, 2, 2, 2, 0);
            _ActivitiesPending_FilterButton.SetBorderInner(Resource.Color.GRAY_TableLine, 0, 0, 0, .5);

            _ActivitiesPending_FilterSectionBackground.Visibility = ViewStates.Visible;

            // The body style ends as FilterTitle, the same style used by the closed look.
            _ActivitiesPending_FilterButton.SetTextStyleBody(Resource.Style.FilterTitle);
        }

        /// <summary>
        /// Closed look: right arrow, even padding and a thin border on all sides, then the panel is
        /// hidden.
        /// </summary>
        private void CloseFilterSection()
        {
            _ActivitiesPending_FilterButton.SetTextStyleBody(Resource.Style.FilterTitle);
            _ActivitiesPending_FilterButton.SetImageArrow(Resource.Drawable.FrecciaDestra_White);
            _ActivitiesPending_FilterButton.SetPadding(4, 4, 4, 4);
            _ActivitiesPending_FilterButton.SetBorder(Resource.Color.GRAY_TableLine, .5);
            _ActivitiesPending_FilterButton.SetBorderInner(Resource.Color.GRAY_TableLine, 0, 0, 0, 0);

            _ActivitiesPending_FilterSectionBackground.Visibility = ViewStates.Gone;
        }

        private void CloseActivitiesFoundSection()
        {

        }


        //AFTER SELECTION
        protected override void OnActivityResult(Int32 requestCode, Result resultCode, Intent data)
        {
            // Lets the base page handle the result first; the branches below all read the same
            // data.
            base.OnActivityResult(requestCode, resultCode, data);

            // An OK result with ride ids comes from the selection page; both id lists are
            // replaced.
            if (resultCode == Result.Ok && data.HasExtra("SelectSubject_SelectedRideIds"))
            {
                _SelectedRideIds = data.GetIntArrayExtra("SelectSubject_SelectedRideIds").ToList();
                _SelectedCategoryIds = data.GetIntArrayExtra("SelectSubject_SelectedCategoryIds").ToList();
            }

            if (resultCode == Result.Ok && data.HasExtra("SelectSubject_SelectedPositions")) // the selection's answer; ActivityExecute answers OK too
            {
                // Returned positions replace the previous selection.
                _SelectSubjects.Clear();
                _SelectSubjects = data.GetIntegerArrayListExtra("SelectSubject_SelectedPositions").ToList();

                List<String> resStrList = data.GetStringArrayListExtra("SelectSubject_SelectedDescriptions").ToList();

                String resStrList2 = null;
                // The label shows the count, in the singular for one and the plural otherwise,
                // including zero.
                if (resStrList.Count == 1)
                {
                    _SelectSubject.Set(null, "CATEGORY/RIDE: " + resStrList.Count.ToString() + "subject", true);
                }
                else
                {
                    _SelectSubject.Set(null, "CATEGORY/RIDE: " + resStrList.Count.ToString() + "subjects", true);
                }
                // Joins the descriptions and then drops the trailing separator, so A and B become
                // "A, B, " and then "A, B".
                for (Int32 i = 0; i < resStrList.Count; i++)
                {
                    resStrList2 = resStrList2 + resStrList[i] + ", ";
                }
                // With no descriptions the string stays null and the previous body text is kept.
                if (resStrList2 != null)
                {
                    resStrList2 = resStrList2.Substring(0, resStrList2.Length - 2);
                    _SelectSubject.SetBody(resStrList2);
                }

            }

            // A null result, for example from a system back, changes nothing more.
            if (data != null)
            {
                // Translation marks a child returning by going back.
                if (data.GetStringExtra("Translation") != null)
                {
                    //DIRECTION BACK PREVIOUS PAGE
                    if (data.GetStringExtra("Translation").CompareTo("TopToBottom") == 0)
                        OverridePendingTransition(Resource.Animation.SlideInDown, Resource.Animation.SlideOutDown);
                    else if (data.GetStringExtra("Translation").CompareTo("LeftToRight") == 0)
                        OverridePendingTransition(Resource.Animation.SlideInLeft, Resource.Animation.SlideOutLeft);

                    // If the child is unwinding to the main menu, this page goes back too and
                    // passes the same target upward.
                    if (data.GetStringExtra("PreviousPage") == "MainMenu")
                    {
                        OnBack("MainMenu");
                    }

                    // A child page can set this Storage flag to ask for a reload after it changed
                    // activities.
                    if (Storage.ActivitiesPendingChangeScheduledActivityList == true)
                    {
                        UpdateActivitiesFromServer();
                    }

                }
                else if (data.GetStringExtra("TranslationForNextPage") != null)
                {
                    // TranslationForNextPage marks a child asking to show another activity by its
                    // row position. The position must be present, since the -1 default is not a
                    // valid index, and the stored state number is compared with 1 to choose the
                    // page.
                    if (Storage.ScheduledActivityList[data.GetIntExtra("ScheduledActivityListPosition", -1)].Value == 1)
                    {
                        // Reads the shared current activity as the child page left it.
                        if (Storage.CurrentScheduledActivity.ActivityInsertByOperator == true)
                        {
                            Storage.SetSelectedCategoryRide(new List<CategoryRide>());

                            Intent exchangeData = new Intent(this, typeof(ActivityNew));
                            exchangeData.PutStringArrayListExtra("ActivityNewPath", new List<String> { "Activity" });
                            exchangeData.PutExtra("ScheduledActivityListPosition", data.GetIntExtra("ScheduledActivityListPosition", 0));
                            exchangeData.PutExtra("AttachmentsImagesNumber", data.GetIntExtra("AttachmentsImagesNumber", 0));
                            exchangeData.PutExtra("AttachmentsVideosNumber", data.GetIntExtra("AttachmentsVideosNumber", 0));
                            exchangeData.PutExtra("AttachmentsFilesNumber", data.GetIntExtra("AttachmentsFilesNumber", 0));
                            exchangeData.PutExtra("AttachmentsAudiosNumber", data.GetIntExtra("AttachmentsAudiosNumber", 0));

                            exchangeData.PutExtra("PreviousPage", "ActivitiesPending");
                            StartActivityForResult(exchangeData, 0);
                            OverridePendingTransition(Resource.Animation.SlideInRight, Resource.Animation.SlideOutRight);
                        }
                        else
                        {
                            Intent exchangeData = new Intent(this, typeof(ActivityExecute));
                            exchangeData.PutStringArrayListExtra("ActivityExecutePath", new List<String> { "Activity" });
                            exchangeData.PutExtra("ScheduledActivityListPosition", data.GetIntExtra("ScheduledActivityListPosition", 0));
                            // Ids come from the Storage list, which is in the same order as the
                            // rows.
                            exchangeData.PutExtra("ActivityListIds", Storage.ScheduledActivityList.Select(a => a.Key).ToArray());
                            exchangeData.PutExtra("ActivityListPosition", data.GetIntExtra("ScheduledActivityListPosition", 0));
                            exchangeData.PutExtra("AttachmentsImagesNumber", data.GetIntExtra("AttachmentsImagesNumber", 0));
                            exchangeData.PutExtra("AttachmentsVideosNumber", data.GetIntExtra("AttachmentsVideosNumber", 0));
                            exchangeData.PutExtra("AttachmentsFilesNumber", data.GetIntExtra("AttachmentsFilesNumber", 0));
                            exchangeData.PutExtra("AttachmentsAudiosNumber", data.GetIntExtra("AttachmentsAudiosNumber", 0));

                            exchangeData.PutExtra("PreviousPage", "ActivitiesPending");
                            StartActivityForResult(exchangeData, 0);
                        }
                    }
                    else
                    {
                        // Any other state opens details, forwarding the attachment counts the
                        // child returned. After the launch, the TranslationForNextPage value picks
                        // the slide and replaces the animation set here.
                        Intent exchangeData = new Intent(this, typeof(ActivityDetails));
                        exchangeData.PutStringArrayListExtra("ActivityDetailsPath", new List<String> { "Activity" });
                        exchangeData.PutExtra("ScheduledActivityListPosition", data.GetIntExtra("ScheduledActivityListPosition", 0));
                        exchangeData.PutExtra("AttachmentsManualsNumber", data.GetIntExtra("AttachmentsManualsNumber", 0));
                        exchangeData.PutExtra("AttachmentsDrawingsNumber", data.GetIntExtra("AttachmentsDrawingsNumber", 0));
                        exchangeData.PutExtra("AttachmentsDocumentsNumber", data.GetIntExtra("AttachmentsDocumentsNumber", 0));
                        exchangeData.PutExtra("AttachmentsImagesNumber", data.GetIntExtra("AttachmentsImagesNumber", 0));
                        exchangeData.PutExtra("AttachmentsVideosNumber", data.GetIntExtra("AttachmentsVideosNumber", 0));
                        exchangeData.PutExtra("AttachmentsFilesNumber", data.GetIntExtra("AttachmentsFilesNumber", 0));
                        exchangeData.PutExtra("AttachmentsAudiosNumber", data.GetIntExtra("AttachmentsAudiosNumber", 0));
                        exchangeData.PutExtra("ActivityDetailsUseExecuteButton", true);

                        exchangeData.PutExtra("PreviousPage", "ActivitiesPending");
                        StartActivityForResult(exchangeData, 0);
                        OverridePendingTransition(Resource.Animation.SlideInRight, Resource.Animation.SlideOutRight);
                    }


                    //DIRECTION NEXT PAGE

                    if (data.GetStringExtra("TranslationForNextPage").CompareTo("LeftToRight") == 0)
                        OverridePendingTransition(Resource.Animation.SlideInLeft, Resource.Animation.SlideOutLeft);
                    else if (data.GetStringExtra("TranslationForNextPage").CompareTo("RightToLeft") == 0)
                        OverridePendingTransition(Resource.Animation.SlideInRight, Resource.Animation.SlideOutRight);
                    else if (data.GetStringExtra("TranslationForNextPage").CompareTo("BottomToTop") == 0)
                        OverridePendingTransition(Resource.Animation.SlideInUp, Resource.Animation.SlideOutUp);
                    else if (data.GetStringExtra("TranslationForNextPage").CompareTo("TopToBottom") == 0)
                        OverridePendingTransition(Resource.Animation.SlideInDown, Resource.Animation.SlideOutDown);
                }
            }
        }

        //BACK BUTTON
        public override Boolean OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // Back runs OnBack, which sets the result and finishes before the base handler also
            // sees the key.
            if (keyCode == Keycode.Back)
            {
                OnBack();
            }
            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// Clears the list, asks the repository for activities matching the current tabs, date
        /// range, word, priorities and ride/category ids, then refreshes the screen and clears the
        /// Storage reload flag.
        /// </summary>
        private async void UpdateActivitiesFromServer()
        {
            // Blanks the result count while the request runs.
            _ActivitiesPending_FilterButton.SetNumber_R(null);
            scheduledActivitiesFilteredOnServer.Clear();

            // The range is taken from the date control, each end moved forward by one second.
            ResGetActivityList activityList = await UILockManager.Execute(RepoManager.ScheduledActivityRepository.GetActivityList(
                                                                                                     _ActivitiesPending_Date.StartDate.AddSeconds(1),
                                                                                                     _ActivitiesPending_Date.EndDate.AddSeconds(1),
                                                                                                     _TabButton.Button3IsClick,
                                                                                                     _TabButton.Button2IsClick,
                                                                                                     _TabButton.Button1IsClick,
                                                                                                     false,
                                                                                                     String.Empty,
                                                                                                     _FilterByWord,
                                                                                                     _activityPriority,
                                                                                                     null,
                                                                                                     _activitySpecialTools,
                                                                                                     _activitySpareParts,
                                                                                                     _SelectedRideIds,
                                                                                                     _SelectedCategoryIds,
                                                                                                     null));

            // A null answer closes the page. Finish only schedules the close, so the code below
            // still runs with the cleared list.
            if (activityList == null)
            {
                Finish();
            }

            if (activityList != null)
            {
                // A result with no Activities leaves the list empty.
                var res = activityList.Activities?.AsQueryable();
                if (res != null)
                {
                    scheduledActivitiesFilteredOnServer.AddRange(res);
                }
            }


            // Redraws with the new data, in server order unless this is the first refresh, when
            // the default date sort applies.
            RefreshUI();

            // Cleared after loading, so OnActivityResult reloads again only if a child sets the
            // flag anew.
            Storage.ActivitiesPendingChangeScheduledActivityList = false;
        }

        /// <summary>
        /// Turns UILockManager busy changes into a wait dialog and shows any error message the
        /// manager holds.
        /// </summary>
        public override void Activity_OnBusy(Object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            UILockManager stub = null;
            // Reacts only to changes of IsBusy, whose name comes from Common.GetPropertyName
            // instead of a string literal.
            if (args.PropertyName == Common.GetPropertyName(() => stub.IsBusy))
            {
                var context = sender as UILockManager;
                if (context != null && context.IsBusy == true)
                {
                    // Busy shows the wait dialog; not busy, or a sender that is not a
                    // UILockManager, hides it.
                    PresentationManager.ShowWaitDialog(this, "Busy", "Retrieving ....", false);
                }
                else
                {
                    PresentationManager.HideWaitDialog();
                }
                // Any non-empty error message is shown as a long toast, whether the manager is
                // busy or not.
                if (context != null)
                {
                    var message = context.ErrorMessage;
                    if (!String.IsNullOrEmpty(message))
                    {
                        Toast.MakeText(this, message, ToastLength.Long).Show();
                    }
                }
            }
        }
    }
}
