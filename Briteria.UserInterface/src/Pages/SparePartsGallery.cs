/*
 * Shows the spare parts of a ride, a scheduled activity or a local scheduled activity in a
 * two-column image grid. The grid has a collapsible filter panel with four tab buttons, group and
 * item name boxes, and confirm and reset buttons. OnCreate builds the UI and picks the starting
 * view type from the intent. The initial load, every tab click, confirm and reset all run
 * RefreshData through UILockManager. RefreshData builds a SparePartFilterToApply from the tab
 * state and the stored names, chooses the query from the intent ids, and passes the result to the
 * grid. _dataChanged remembers whether any child page returned Ok, so that OnBack can report Ok to
 * the caller. The gesture-listener members only mark events as consumed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Briteria.Common;
using Briteria.DataBuffer;
using Briteria.Storage;
using Briteria.Storage.Repositories;
using Briteria.UIEntities.Entities;
using Briteria.UIEntities.Enums;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Utils;
using rides.protocol;
using Environment = System.Environment;
using AppServices = Briteria.UserInterface.AppServices;
using Color = Android.Graphics.Color;
using Path = System.IO.Path;

namespace Briteria.UserInterface.Pages
{
    [Activity(Label = "Gallery Spare Parts", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]
    class SparePartsGallery : UActivity, GestureDetector.IOnGestureListener
    {
        public const string PathIntentName = "SparePartsGallery_Path";
        public const string PositionIntentName = "SparePartsGallery_Position";
        public const string RideIdIntentName = "SparePartsGallery_RideId";
        public const string ActivityIdIntentName = "SparePartsGallery_ActivityId";
        public const string ActivityTypeIntentName = "SparePartsGallery_ActivityType";
        public const string LocalScheduledActivityIdIntentName = "SparePartsGallery_LocalScheduledActivityId";
        /// <summary>
        /// A boolean extra; when true it overrides every other rule that picks the starting view
        /// type.
        /// </summary>
        public const string SparePartsGallerySuggestedMode = "SparePartsGallerySuggestedMode";

        UGen_SparePartTabButton _tabButtonsView;
        UGen_FilterSpareParts _filterView;
        LinearLayout _filterBackgroundView;
        UGen_ViewText _positionView;

        UGen_GridImages _imagesGrid;
        LinearLayout _directoryGrid;
        ListView _directoryListView;

        /// <summary>
        /// Set once any child returns Ok and never cleared; it decides whether OnBack reports Ok or
        /// Canceled.
        /// </summary>
        bool _dataChanged = false;
        /// <summary>
        /// Number of spare parts returned by the last RefreshData call.
        /// </summary>
        int _totalElements = 0;

        /// <summary>
        /// The name filters: empty at start, copied from the text boxes on confirm, and set to null
        /// on reset; null and empty both mean no name filter.
        /// </summary>
        string _groupName;
        string _itemName;

        protected override int TopLayoutResourceId() => Resource.Id.SparePartsGalleryView;

        public override void OnBack(string previousPage = null)
        {
            Intent i = new Intent();

            i.PutExtra("PreviousPage", previousPage != null ? previousPage : Intent.GetStringExtra("PreviousPage"));
            i.PutExtra("Transition", (int)RRConstants.Transition.LeftToRight);
            // Tells the caller which page it is returning from.
            i.PutExtra("ReturnedPage", "SparePartGallery");

            // Reports Ok to the caller if a child changed data while this page was open.
            SetResult(_dataChanged ? Result.Ok : Result.Canceled, i);
            Finish();
        }

        protected override void OnResume()
        {
            base.OnResume();
            AppServices.Broadcast.UpdateReceiverContext(this);

            RefreshNetworkStatus();
        }

        protected override async void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)Application).CurrentActivity = this;
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.SparePartsGalleryMain);
            Init(Intent.GetStringArrayListExtra(PathIntentName).ToList());
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            //Position
            _positionView = new UGen_ViewText(ApplicationContext);
            _positionView.Init(FindViewById<LinearLayout>(Resource.Id.DirectoryPath), true);
            _positionView.SetSeparatorColor(Resource.Color.SeparatorClassicGray);
            _positionView.SetTableSize(1, 1);
            _positionView.SetElement(0, 0, Intent.GetStringExtra(PositionIntentName));

            //Content
            _directoryGrid = FindViewById<LinearLayout>(Resource.Id.FolderContent);
            _directoryListView = FindViewById<ListView>(Resource.Id.ListContents);

            //Select filters
            _filterView = new UGen_FilterSpareParts(this);
            _filterView.Init(FindViewById<LinearLayout>(Resource.Id.FilterContainer), true);
            // The filter header starts in its inactive look and changes only when confirm or reset
            // is pressed.
            _filterView.FilterDeactivated();
            _filterView.SetImageArrow(Resource.Drawable.CommonArrowPic);
            _filterView.SetArrowColor(Resource.Color.ArrowRightGray);
            _filterView.SetSeparatorSize(0, 0);

            int[] images = new int[] { Resource.Drawable.SparePartsGalleryTabButtonItem, Resource.Drawable.SparePartsGalleryTabButtonAsset, Resource.Drawable.SparePartsGalleryMenuSuggestedPartList, Resource.Drawable.SparePartsGalleryMenuItemUsed, Resource.Drawable.SparePartsGalleryMenuItemGroup };    
            _filterView.SetFiltersImages(images);

            _filterBackgroundView = FindViewById<LinearLayout>(Resource.Id.FilterBackground);
            // The panel starts collapsed, and its Visibility also serves as the open/closed state
            // that the header click toggles.
            _filterBackgroundView.Visibility = ViewStates.Gone;

            _filterView.View.Click += delegate {
                //Open
                if (_filterBackgroundView.Visibility == ViewStates.Gone)
                {
                    OpenFilterSection();
                }
                //Close
                else if (_filterBackgroundView.Visibility == ViewStates.Visible)
                {
                    CloseFilterSection();
                }
            };

            // One layout-params object is reused for the tab view and for both text boxes added to
            // the panel.
            var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

            // - Botones
            _tabButtonsView = new UGen_SparePartTabButton(this);
            _tabButtonsView.Init(FindViewById<LinearLayout>(Resource.Id.TopButtons4), true);
            FindViewById<LinearLayout>(Resource.Id.FilterSubContainer).AddView(_tabButtonsView.View, layoutParams);

            //Buttons' captions
            _tabButtonsView.SetButton1(Resource.Drawable.SparePartsGalleryTabButtonItem, AppResources.SparePart_filter_asset);
            _tabButtonsView.SetButton2(Resource.Drawable.SparePartsGalleryTabButtonAsset, AppResources.SparePart_filter_generic);
            _tabButtonsView.SetButton3(Resource.Drawable.SparePartsGalleryMenuSuggestedPartList, AppResources.SparePart_filter_suggested);
            _tabButtonsView.SetButton4(Resource.Drawable.SparePartsGalleryMenuItemUsed, AppResources.SparePart_filter_used);

            _tabButtonsView.SetTextStyle(Resource.Style.SmallText_Black_C_A);


            //Chooses the initial view type based on the activity and ride ids from the intent
            var intentActivityId = Intent.GetIntExtra(ActivityIdIntentName, 0);
            var intentRideId = Intent.GetIntExtra(RideIdIntentName, 0);
            var intentSuggestedMode = Intent.GetBooleanExtra(SparePartsGallerySuggestedMode, false);
            var intentActivityType = (ActivityState)Intent.GetIntExtra(ActivityTypeIntentName, 0);

            SparePartView intitalViewType = SparePartView.Default;

            // Order of precedence: suggested mode, then an activity id with its state, then ride
            // id 100000 for GenericSparePart, otherwise Ride. For example, activity id 5 with
            // state Running gives ActivityRunning, and a positive activity id with any other state
            // keeps Default.
            if (intentSuggestedMode)
            {
                intitalViewType = SparePartView.SuggestedMode;
            }
            else if (intentActivityId > 0)
            {
                if (intentActivityType == ActivityState.ToPerform)
                    intitalViewType = SparePartView.ActivityToPerform;
                else if (intentActivityType == ActivityState.Paused)
                    intitalViewType = SparePartView.ActivityPause;
                else if (intentActivityType == ActivityState.Running)
                    intitalViewType = SparePartView.ActivityRunning;
                else if (intentActivityType == ActivityState.Finished)
                    intitalViewType = SparePartView.ActivityFinished;
            }
            else if (intentRideId == 100000)
            {
                intitalViewType = SparePartView.GenericSparePart;
            }
            else
            {
                intitalViewType = SparePartView.Ride;
            }

            // The tab control sets itself up from this view type; RefreshData later reads the
            // clicked and enabled state of its buttons.
            _tabButtonsView.SetInitialViewType(intitalViewType);

            //Events recover results database
            _tabButtonsView.View.FindViewById<LinearLayout>(Resource.Id.button1_container).Click += async delegate
            {
                await UILockManager.Execute(RefreshData());
            };
            _tabButtonsView.View.FindViewById<LinearLayout>(Resource.Id.button2_container).Click += async delegate
            {
                await UILockManager.Execute(RefreshData());
            };
            _tabButtonsView.View.FindViewById<LinearLayout>(Resource.Id.button3_container).Click += async delegate
            {
                await UILockManager.Execute(RefreshData());
            };
            _tabButtonsView.View.FindViewById<LinearLayout>(Resource.Id.button4_container).Click += async delegate
            {
                await UILockManager.Execute(RefreshData());
            };

            //Initialize values
            _groupName = string.Empty;
            UGen_EditText groupNameText = new UGen_EditText(ApplicationContext);
            groupNameText.Init(FindViewById<LinearLayout>(Resource.Id.TopButtons4), false);
            groupNameText.Set(AppResources.SparePart_filter_group_title, AppResources.CommonActivities_filter_by_word_body, string.Empty);
            // The separator is 3/8 of the screen width.
            groupNameText.SetSeparatorSize(1, 3 * WidthScreen / 8f);
            FindViewById<LinearLayout>(Resource.Id.FilterSubContainer).AddView(groupNameText.View, layoutParams);

            _itemName = string.Empty;
            UGen_EditText itemNameText = new UGen_EditText(ApplicationContext);
            itemNameText.Init(FindViewById<LinearLayout>(Resource.Id.TopButtons4), false);
            itemNameText.Set(AppResources.SparePart_filter_item_title, AppResources.CommonActivities_filter_by_word_body, string.Empty);
            itemNameText.SetSeparatorSize(1, 3 * WidthScreen / 8f);
            FindViewById<LinearLayout>(Resource.Id.FilterSubContainer).AddView(itemNameText.View, layoutParams);

            // - Botones
            UGen_GroupButtons buttonFilters = new UGen_GroupButtons(ApplicationContext);
            buttonFilters.Init(FindViewById<LinearLayout>(Resource.Id.FilterSubContainer), true);

            //Chanage sizes to two columns
            buttonFilters.SetNumberCols(2);

            //Buttons
            Button b1 = new Button(this);
            b1.Text = AppResources.ButtonGeneric_confirm;
            // The order matters: the text is copied into the fields before RefreshData runs, so
            // the query uses the new names.
            b1.Click += async delegate
            {
                //Apply filter
                _filterView.FilterActivated();

                //Update filter values
                _groupName = groupNameText.GetBody();
                _itemName = itemNameText.GetBody();

                CloseFilterSection();

                //Requery data to database
                await UILockManager.Execute(RefreshData());

            };
            buttonFilters.Set(b1);

            //Reset filters
            Button b2 = new Button(this);
            b2.Text = AppResources.ButtonGeneric_reset_default;
            b2.Click += async delegate
            {
                _filterView.FilterDeactivated();

                // Clears both text boxes back to their titles with empty bodies.
                groupNameText.Set(AppResources.SparePart_filter_group_title, AppResources.CommonActivities_filter_by_word_body, string.Empty);
                itemNameText.Set(AppResources.SparePart_filter_item_title, AppResources.CommonActivities_filter_by_word_body, string.Empty);

                // Null counts as "no name filter" for IsNullOrEmpty, the same as the empty start
                // value.
                _groupName = null;
                _itemName = null;

                CloseFilterSection();

                //Requery data to database
                await UILockManager.Execute(RefreshData());
            };
            buttonFilters.Set(b2);


            //Content view
            _imagesGrid = new UGen_GridImages(this);
            _imagesGrid.Init(_directoryGrid, true);
            _imagesGrid.SetNumberCols(2);

            // The list view is hidden; this page shows its content only in the grid.
            _directoryListView.Visibility = ViewStates.Gone;

            // Initial load, run only after all controls above exist, because RefreshData reads the
            // tab buttons and the filter view.
            await UILockManager.Execute(RefreshData());
        }

        async System.Threading.Tasks.Task RefreshData()
        {
            // The wait dialog opens before the query and closes after the grid is filled.
            PresentationManager.ShowWaitDialog(this, AppResources.Msg_Generic_please_wait, AppResources.Msg_Generic_querying_data_from_DB);

            //Intent data
            var intentRideId = Intent.GetIntExtra(RideIdIntentName, 0);
            var activityId = Intent.GetIntExtra(ActivityIdIntentName, 0);
            var localScheduledActivityId = Intent.GetIntExtra(LocalScheduledActivityIdIntentName, 0);
            var intentActivityType = (ActivityState)Intent.GetIntExtra(ActivityTypeIntentName, 0);

            //Only usage edit allowed while the activity is running
            var editableUsages = intentActivityType == ActivityState.Running;
            // Suggested parts are listed first while the activity is still to be performed or is
            // paused.
            var suggestedFirst = intentActivityType == ActivityState.ToPerform || intentActivityType == ActivityState.Paused;

            //Database query
            var dataRepository = new Briteria.Storage.Repositories.SparePartDbRepoAsync(App.Storage.NewAsyncDbConnection(AppSettings.CurrentUser.UserId));
            List<SparePartEx> spareParts;
            SparePartFilterType filterType = SparePartFilterType.None;
            // Flags are combined with OR. For example, buttons 1 and 4 clicked with button 4
            // enabled and group "Motor" give AssetOnly | UsedOnly | NameFilter. Buttons 3 and 4
            // count only when enabled.
            if (_tabButtonsView.Button1IsClick) filterType |= SparePartFilterType.AssetOnly;
            if (_tabButtonsView.Button2IsClick) filterType |= SparePartFilterType.GenericOnly;
            if (_tabButtonsView.Button3IsClick && _tabButtonsView.EnableButton3) filterType |= SparePartFilterType.SuggestedOnly;
            if (_tabButtonsView.Button4IsClick && _tabButtonsView.EnableButton4) filterType |= SparePartFilterType.UsedOnly;
            if (!string.IsNullOrEmpty(_groupName) || !string.IsNullOrEmpty(_itemName)) filterType |= SparePartFilterType.NameFilter;
            // The filter header is told which flags are active.
            _filterView.SetActiveFilter(filterType);
            SparePartFilterToApply filter = new SparePartFilterToApply()
            {
                SparePartFilterType = filterType,
                ScheduledActivityId = activityId,
                LocalScheduledActivityId = localScheduledActivityId,
                RideId = intentRideId,
                GroupName = _groupName,
                ItemName = _itemName,
                UserId = AppSettings.CurrentUser.UserId
            };

            //The query depends on the intent values: local activity, activity or ride
            if (localScheduledActivityId < 0)
            {
                // A negative local id takes precedence over everything else, so local -3 with
                // activity id 7 still runs the local query.
                spareParts = await dataRepository.GetSparePartAttachmentsForLocalActivity(filter);
            }
            else if (activityId > 0)
            {
                spareParts = await dataRepository.GetSparePartAttachmentsForActivity(filter);
            }
            else if (intentRideId > 0)
            {
                // A ride id of 100000 is positive, so the generic view also goes through the ride
                // query.
                spareParts = await dataRepository.GetSparePartAttachmentsForRide(filter);
            }
            else
            {
                // With no negative local id, no positive activity id and no positive ride id,
                // there is nothing to query.
                throw new InvalidOperationException("Invalid intent values");
            }

            //Fill number of elements
            _totalElements = spareParts.Count;

            //Data to show in control
            var param = new UGen_GridImages.GridImagesParameter();
            param.SpareParts = spareParts;
            param.LocalScheduledActivityId = localScheduledActivityId;
            param.ScheduledActivityId = activityId;
            param.EditableUsages = editableUsages;
            param.ShowSuggestedFirst = suggestedFirst;

            // The grid receives the parts together with the activity ids and the edit and ordering
            // flags.
            _imagesGrid.SetSpareParts(param);

            PresentationManager.HideWaitDialog();
        }

        /// <summary>
        /// Switches the header to its open look (down arrow, no bottom padding, border changes)
        /// before showing the panel; CloseFilterSection undoes each of these steps.
        /// </summary>
        void OpenFilterSection()
        {
            _filterView.SetArrowColor(Resource.Color.ArrowDownGray);
            _filterView.SetPadding(4, 4, 4, 0);

            //Change border
            _filterView.SetBorder(Resource.Color.SeparatorClassicGray, 2, 2, 2, 0);
            _filterView.SetBorderInner(Resource.Color.ArrowRightGray, 0, 0, 0, 0.5);

            _filterBackgroundView.Visibility = ViewStates.Visible;
        }

        void CloseFilterSection()
        {
            //Change color to original one
            _filterView.SetArrowColor(Resource.Color.ArrowRightGray);

            //Restore to original padding
            _filterView.SetPadding(4, 4, 4,4);
           
            //Restore border
            _filterView.SetBorder(Resource.Color.ArrowRightGray, 0.5);
            _filterView.SetBorderInner(Resource.Color.ArrowRightGray, 0, 0, 0, 0);

            _filterBackgroundView.Visibility = ViewStates.Gone;
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // An Ok from any child is kept; a later Canceled does not reset it.
            if (resultCode == Result.Ok)
            {
                _dataChanged = true;
            }
            if (data != null)
            {
                GuiHelper.ExecuteTransition(this, data);
                // A child that asks for the main menu makes this page close as well, passing the
                // request on.
                if (string.Equals(data.GetStringExtra("PreviousPage"), "MainMenu", StringComparison.OrdinalIgnoreCase))
                {
                    OnBack("MainMenu");
                }
            }
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                OnBack();
            }
            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// Every touch on the activity itself is consumed without any action.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            return true;
        }

        /// <summary>
        /// The IOnGestureListener members either return true, which marks the event as consumed, or
        /// do nothing.
        /// </summary>
        public bool OnDown(MotionEvent e)
        {
            return true;
        }

        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            return true;
        }

        public void OnLongPress(MotionEvent e)
        {

        }

        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            return true;
        }

        public void OnShowPress(MotionEvent e)
        {

        }

        public bool OnSingleTapUp(MotionEvent e)
        {
            return true;
        }
    }
}
