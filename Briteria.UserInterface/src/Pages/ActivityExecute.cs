/*
 * Part of the Android screen for executing a scheduled activity, covering photo recompression,
 * returning to the calling page, saving the participation start time, resume handling, dp-to-pixel
 * conversion and a popup for renaming the scheduled activity. The navigation methods never open
 * pages themselves: they put extras on a result Intent, call SetResult and then Finish, so the
 * caller decides what to show next. _activity and _myPartecipation are shared state read and
 * written by the time and rename handlers, and each write opens its own database connection using
 * the current user's id as the schema.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Briteria.BusinessLogic;
using Briteria.Common;
using Briteria.Logger;
using Briteria.Storage.Entities;
using Briteria.Storage.Repositories;
using Briteria.UIEntities.Entities;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Utils;
using GuiHelper = Briteria.UserInterface.Utils.GuiHelper;

namespace Briteria.UserInterface.Pages
{
    [Activity(Label = "Execute Activity", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]
    partial class ActivityExecute : UActivity, GestureDetector.IOnGestureListener
    {
        private const string attachment_not_yet_downloaded = "attachment_not_yet_downloaded";

        #region Data Members
        private const int PICTURE_FROM_STEP     = 0x64; // 100
        private const int RESULT_FROM_EDIT_NOTE = 0X6E; // 110
        private const int RESULT_FROM_TRAVEL_DETAIL = 0X6F; // 111
        private const int RESULT_FROM_ACTIVITY_ATTACHMENT = 0x70; // 112
        private const int RESULT_FROM_DIGITAL_SIGNATURE = 0x71; // 113
        private const int RESULT_FROM_CUSTOM_STEP       = 0x72; // 114        
        private const int RESULT_FROM_SPARE_PARTS  = 0x73;   // 115 
        private const int RESULT_FROM_STEP_MODAL_POPUP  = 0x74; // 116
        private const bool GUEST_USER_SHOW_SAVE_OPTION = false;

        private AlertDialog d;
        private UGen_EditText _myNotesView;
        private List<UGen_ListItemButton> _stepViews = new List<UGen_ListItemButton>();
        private List<EditText> _stepNoteTexts = new List<EditText>();
        private UGen_TableButtons _attachmentsView;
        public List<string> _allStepsTitle = new List<string>();
        public bool _busy;
        private int[] _activityIds;
        private string[] _activityLocalIds;
        /// <summary>
        /// Index of the shown activity in the caller's list; OpenScheduledActivity moves it by one
        /// and sends it back as "ActivityListPosition".
        /// </summary>
        private int _currentPosition;
  
        private ScheduledActivityEx _activity;
        private ActivityPartecipationEx _myPartecipation;
        private List<ActivityStepStateEx> _myStepStates = new List<ActivityStepStateEx>();
        private List<ActivityStepStateEx> _otherStepStates = new List<ActivityStepStateEx>();
        private GestureDetector _gestureDetector;
        private List<DB_Attachment> _attachments;
        private List<SparePartEx> _usedSparePart = new List<SparePartEx>();
        private int num_step = 0 ;
        private int max_step = 0 ;
        private int _selectedStepPosition;
        private int _selectedStepId;
        /// <summary>
        /// Reported to the caller by OnBack as both "ActivityChanged" and part of
        /// "ActivityListChanged".
        /// </summary>
        private bool _activityStateChanged = false;
        private bool _isCustom;
        private string _userName;
        private string _selectedStepTargetFile = null;

        private bool _isModified = false;

        #endregion


        #region Save methods
        /// <summary>
        /// Overwrites the source file in place with a JPEG at quality 30 and returns the same path,
        /// so callers keep using the path they already hold.
        /// </summary>
        public string ResizeImage(string sourceFilePath)
        {
            // The bitmap is decoded in full before the FileStream opens, because FileMode.Create
            // truncates the file and decoding afterwards would read an empty file.
            Bitmap bitmap = BitmapFactory.DecodeFile(sourceFilePath);
            using (var ostream = new FileStream(sourceFilePath, FileMode.Create))
            {
                // compress the source image to the destination        
                bitmap.Compress(Bitmap.CompressFormat.Jpeg, 30, ostream); 
            }

           return sourceFilePath;
        }
        #endregion

        #region ScheduledActivity methods

        /// <summary>
        /// Moves one step back or forward in the caller's activity list by closing this page with
        /// an Ok result that carries the new position. There is no bounds check here on
        /// _currentPosition.
        /// </summary>
        private void OpenScheduledActivity(bool previous)
        {
            Intent intent = new Intent();
            if (previous)
            {
                _currentPosition--;
                intent.PutExtra("TransitionForNextPage", 2);
            }
            else
            {
                _currentPosition++;
                intent.PutExtra("TransitionForNextPage", 4);
            }
            intent.PutExtra("ActivityListPosition", _currentPosition);
            // Navigating sideways reports the activity as unchanged, unlike OnBack, which reports
            // the real _activityStateChanged flag.
            intent.PutExtra("ActivityChanged", false);
            SetResult(Result.Ok, intent);
            Finish();
        }

        protected override int TopLayoutResourceId() => Resource.Id.LinearLayout_ExecuteActivity_TopBar;

        public override void OnBack(string previousPage = null)
        {
            // While _busy is set, back navigation is ignored, so the page stays open until the
            // running work clears the flag.
            if (_busy)
                return;

            Intent intent = new Intent();
            // Falls back to the "PreviousPage" extra this page was started with, so the caller's
            // back chain survives when no page is passed.
            intent.PutExtra("PreviousPage", previousPage ?? Intent.GetStringExtra("PreviousPage"));
            intent.PutExtra("Transition", 2);
            // The list is flagged as changed if this page changed the activity state or
            // IsConflictStateChanged reports true.
            intent.PutExtra("ActivityListChanged", _activityStateChanged || IsConflictStateChanged());
            intent.PutExtra("ActivityChanged", _activityStateChanged);

            SetResult(Result.Ok, intent);
            Finish();                        
        }
        #endregion

        #region EditPartecipation
        protected override async void UpdateDateTimeDisplay()
        {
            var tvStartTime = FindViewById<TextView>(Resource.Id.buttonStartTime);
            // Pads hour and minute to two digits, e.g. 9:05 shows as "09:05".
            tvStartTime.Text = $"{_startTime.Hour:00}:{_startTime.Minute:00}";

            // Update partecipation
            var schema = AppSettings.CurrentUser.UserId;
            var conn = App.Storage.NewAsyncDbConnection(schema);
            var dbRepo = new ActivityDbRepoAsync(conn);
            // A participation row is inserted first when none exists yet, so the update below
            // always has an object to write to.
            if (_myPartecipation == null)
            {
                _myPartecipation = await dbRepo.InsertPartecipationFromApp(_activity, AppSettings.CurrentUser.UserId);
            }
            _myPartecipation.Hour = _startTime.Hour;
            _myPartecipation.Minute = _startTime.Minute;
            await dbRepo.UpdatePartecipationFromApp(_myPartecipation);            
        }
        #endregion      

        #region Gesture
        protected override void OnResume()
        {
            // Rebinds the broadcast receiver to this instance, so broadcasts reach the page now in
            // front, then refreshes the network indicator.
            base.OnResume();
            AppServices.Broadcast.UpdateReceiverContext(this);
            RefreshNetworkStatus();
        }
        #endregion

        protected int ConvertDpToPixels(double dpValue)
        {
            // Get the screen's density scale
            var scale = Resources.DisplayMetrics.Density;
            // The cast truncates instead of rounding, e.g. 5 dp at density 2.625 gives 13.125 and
            // becomes 13 pixels.
            return (int)(dpValue * scale);
        }

        /// <summary>
        /// Shows a modal popup that edits the scheduled activity's name and saves it to the
        /// database, then updates titleView.
        /// </summary>
        private void ShowUserPopupForEditStep(UGen_TableTextView titleView)
        {
            var buttonCancel = new Button(this) { Text = AppResources.ButtonGeneric_cancel };

            View view = LayoutInflater.Inflate(Resource.Layout.PopupEditScheduledStep, null);
            view.FindViewById<TextView>(Resource.Id.editScheduledStep_title).Text = AppResources.Msg_ScheduledActivity_edit_scheduled_name_title;
            view.FindViewById<TextView>(Resource.Id.editScheduledStep_message).Text = GuiHelper.ReplaceSpecialCharacters(AppResources.Msg_ScheduledActivity_edit_scheduled_name_message);
            view.FindViewById<EditText>(Resource.Id.editScheduledStep_name).Text = _activity.ScheduledName;

            var popup = new AlertDialog.Builder(this);
            popup.SetView(view);
            // With cancelable off, the dialog closes only through its OK or Cancel button.
            popup.SetCancelable(false);
            popup.SetPositiveButton(AppResources.ButtonGeneric_ok, (c, ev) =>
            {
                var name = view.FindViewById<EditText>(Resource.Id.editScheduledStep_name).Text;
                // The unchanged-name check runs before the empty check, so an empty input is
                // rejected as empty only when the current name is not already empty.
                if (_activity.ScheduledName.Equals(name))
                {
                    Toast.MakeText(this, AppResources.Msg_ScheduledActivity_scheduled_name_not_changed, ToastLength.Short).Show();
                    return;
                }

                if (string.IsNullOrEmpty(name))
                {
                    Toast.MakeText(this, AppResources.Msg_ScheduledActivity_scheduled_name_not_empty, ToastLength.Short).Show();
                    return;
                }
                try
                {
                    var ar = new ActivityDbRepo(App.Storage.NewDbConnection(AppSettings.CurrentUser.UserId));
                    // The stored record is loaded again instead of using _activity, and it is
                    // marked Dirty with a UTC LastModify time.
                    var sa = ar.Get(_activity.ScheduledActivityId);
                    sa.ScheduledActivityName = name;
                    sa.Dirty = true;
                    sa.LastModify = DateTime.UtcNow ;
                    ar.Update(sa);
                    // The in-memory name and title view change only after ar.Update returns, so a
                    // failed save leaves the screen showing the old name.
                    _activity.ScheduledActivityName = name;
                    titleView.SetElement(0, 0, AppResources.ActivitiesDetail_title, _activity.ScheduledName, null);
                    Toast.MakeText(this, AppResources.Msg_ScheduledActivity_scheduled_name_changed, ToastLength.Short).Show();
                }
                catch (Exception ex)
                {
                    Logger.Logger.Default.Log(ex);
                    Toast.MakeText(this, AppResources.Msg_ScheduledActivity_error_during_update_name, ToastLength.Short).Show();
                }
            });
            popup.SetNegativeButton(buttonCancel.Text, (a, b) =>
            {
                // The Cancel button was built only to supply this label; clicking the dialog's
                // Cancel runs CallOnClick on it.
                buttonCancel.CallOnClick();
            });
            popup.Create().Show();
        }
    }
}
