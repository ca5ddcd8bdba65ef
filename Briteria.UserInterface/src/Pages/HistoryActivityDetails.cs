/*
 * Shows a read-only details page for one scheduled activity picked from a history list. It shows
 * the title, the ride or category, the priority with a coloured circle, a link to the full
 * activity, user notes, steps with pass/fail marks, and attachment counts. The data is read from
 * the shared Storage fields (ScheduledActivityList, CurrentScheduledActivity,
 * CurrentRunningActivityAdditionalInformation); the caller either fills them in first, or OnCreate
 * loads them when the ActivityListIds extra is present. Horizontal flings go through
 * DispatchTouchEvent to a GestureDetector whose SwipeListener calls OpenActivity. OpenActivity
 * moves the list position, loads the neighbouring activity into Storage and finishes with a result
 * that carries the new position. OnActivityResult replays the transitions reported by child pages
 * and passes a return to the main menu on through OnBack.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.Util;

using Briteria.DataBuffer;
using Briteria.BusinessLogic;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Utils;
using Briteria.Utils;
using Briteria.UIEntities.Entities;
using Briteria.UIEntities.Entities.Enum;


using RRConstants = Briteria.Common.RRConstants;

namespace Briteria.UserInterface.Pages
{
    using Storage = Briteria.DataBuffer.Storage;
    using Common = Briteria.DataBuffer.Common;

    [Activity(Label = "Activity Details", Icon = "@drawable/BriteriaLogo", Theme = "@style/Theme.NoTitle")]
    class HistoryActivityDetails : UActivity, GestureDetector.IOnGestureListener
    {
        /// <summary>
        /// Index into Storage.ScheduledActivityList of the activity on screen. OnCreate sets it
        /// from the starting Intent, and OpenActivity moves it by exactly one before loading the
        /// neighbour.
        /// </summary>
        int _ScheduledHistoryActivityListPosition;

        /// <summary>
        /// Stays null until OnCreate builds it; DispatchTouchEvent checks for that null before
        /// using it.
        /// </summary>
        GestureDetector _GestureDetector;

        /// <summary>
        /// Turns a horizontal fling into previous or next navigation. It only overrides OnFling, so
        /// every other gesture callback keeps the base class default.
        /// </summary>
        private class SwipeListener : GestureDetector.SimpleOnGestureListener
        {
            HistoryActivityDetails _HistoryActivityDetails;

            public SwipeListener(HistoryActivityDetails HistoryActivityDetails)
            {
                _HistoryActivityDetails = HistoryActivityDetails;
            }

            public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
            {
                // A leftward fling: the start x minus the end x must exceed DistanceThreshold, and
                // the absolute horizontal speed must exceed VelocityThreshold. Both thresholds are
                // dp values converted to pixels, so the gesture needs the same physical size on
                // every screen density.
                if (e1.GetX() - e2.GetX() > _HistoryActivityDetails.ConvertDpToPixels(RRConstants.DistanceThreshold) && System.Math.Abs(velocityX) > _HistoryActivityDetails.ConvertDpToPixels(RRConstants.VelocityThreshold))
                {
                    // Going forward is only allowed below the last index. With 5 activities at
                    // position 4, the test 4 < 4 fails and the fling is not consumed.
                    if (_HistoryActivityDetails._ScheduledHistoryActivityListPosition < Briteria.DataBuffer.Storage.ScheduledActivityList.Count - 1)
                    {
                        // Passing false means "next": OpenActivity increments the position and
                        // asks for a right-to-left slide.
                        _HistoryActivityDetails.OpenActivity(false);
                        return true;
                    }
                    else
                    {
                        // Returning false leaves the event unconsumed, so DispatchTouchEvent
                        // passes it on to the views as usual.
                        return false;
                    }
                }
                else if (e2.GetX() - e1.GetX() > _HistoryActivityDetails.ConvertDpToPixels(RRConstants.DistanceThreshold) && System.Math.Abs(velocityX) > _HistoryActivityDetails.ConvertDpToPixels(RRConstants.VelocityThreshold))
                {
                    // A rightward fling moves back, but only when there is an earlier entry; at
                    // position 0 nothing happens.
                    if (_HistoryActivityDetails._ScheduledHistoryActivityListPosition > 0)
                    {
                        _HistoryActivityDetails.OpenActivity(true);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                // Reached for flings that are too short, too slow or not horizontal enough.
                return false;
            }
        }

        /// <summary>
        /// Moves one step through the list, loads that activity into Storage and closes this page
        /// with a result. The result Intent carries the new position, the slide direction and the
        /// attachment counts. Finish runs only after all the awaited loads finish, so this page
        /// stays visible while they run. Each load goes through UILockManager, so Activity_OnBusy
        /// shows the wait dialog meanwhile.
        /// </summary>
        public async void OpenActivity(bool isPreviousScheduledActivity)
        {
            Intent changePage = new Intent();

            if (isPreviousScheduledActivity)
            {
                // The position changes before the load below, so the load uses the neighbour's key
                // and not the current one.
                _ScheduledHistoryActivityListPosition--;
                changePage.PutExtra("TranslationForNextPage", "LeftToRight");
            }
            else
            {
                _ScheduledHistoryActivityListPosition++;
                changePage.PutExtra("TranslationForNextPage", "RightToLeft");
            }

            // Written after the increment or decrement, so the receiver gets the new index, not
            // the one that was shown.
            changePage.PutExtra("ScheduledActivityListPosition", _ScheduledHistoryActivityListPosition);

            // Replaces the shared CurrentScheduledActivity; every page that reads Storage sees the
            // neighbour from here on.
            Storage.CurrentScheduledActivity = await UILockManager.Execute(
                RepoManager.ScheduledActivityRepository.GetScheduledActivity(Storage.ScheduledActivityList[_ScheduledHistoryActivityListPosition].Key));

            // When the load returns null, the additional information and the attachment count
            // extras are all left out of the result.
            if (Storage.CurrentScheduledActivity != null)
            {
                List<rides.protocol.Attachment> ActivityAttachmentList = new List<rides.protocol.Attachment>();
                ActivityAttachmentList = await UILockManager.Execute(
                   RepoManager.ActivityAttachmentRepository.GetAttachmentListFromScheduledActivity(Storage.CurrentScheduledActivity.ScheduledActivityId));

                // The running information (step states and notes) is keyed by
                // ActivityPartecipation, not by ScheduledActivityId.
                Storage.CurrentRunningActivityAdditionalInformation = await UILockManager.Execute(
                   RepoManager.ScheduledActivityRepository.GetRunningActivityAdditionalInformation(Storage.CurrentScheduledActivity.ActivityPartecipation));

                if (ActivityAttachmentList != null)
                {
                    // Counts attachments by content type. For example, two images and one audio
                    // give Images 2, Audios 1, Videos 0 and Files 0. Only these four types are
                    // reported for a scheduled activity.
                    changePage.PutExtra("AttachmentsImagesNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == (int)ConstContent.Images));
                    changePage.PutExtra("AttachmentsVideosNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == (int)ConstContent.Videos));
                    changePage.PutExtra("AttachmentsFilesNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == (int)ConstContent.Files));
                    changePage.PutExtra("AttachmentsAudiosNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == (int)ConstContent.Audios));
                }

            }

            // The result is Canceled even when navigating; the extras are what tell the receiver
            // about the new position and direction.
            SetResult(Android.App.Result.Canceled, changePage);
            Finish();
        }

        /// <summary>
        /// Gives the base class the id of this page's top layout.
        /// </summary>
        protected override int TopLayoutResourceId()
        {
            return Resource.Id.HistoryActivityDetails_RelativeLayout_Top;
        }

        /// <summary>
        /// Closes the page with a left-to-right slide. When previousPage is null, it reuses the
        /// PreviousPage extra this page was started with, so the back target passes through
        /// unchanged.
        /// </summary>
        public override void OnBack(string previousPage)
        {
            Intent exchData = new Intent();
            if (previousPage != null)
            {
                exchData.PutExtra("PreviousPage", previousPage);
            }
            else
            {
                exchData.PutExtra("PreviousPage", this.Intent.GetStringExtra("PreviousPage"));
            }

            exchData.PutExtra("Translation", "LeftToRight");

            SetResult(Android.App.Result.Canceled, exchData);

            Finish();
        }

        /// <summary>
        /// Runs each time the page comes to the foreground. It points the shared broadcast receiver
        /// at this instance and refreshes the network indicator.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            AppServices.Broadcast.UpdateReceiverContext(this);
            RefreshNetworkStatus();
        }

        /// <summary>
        /// Builds the whole page once. It sets this as the current activity, sets the layout and
        /// path, then fixes the list position and, if needed, loads the data. After that it adds
        /// each section to the body layout in display order. Everything after the load reads
        /// Storage.CurrentScheduledActivity and CurrentRunningActivityAdditionalInformation
        /// directly, so both must be set by then, either by the caller or by the ActivityListIds
        /// branch.
        /// </summary>
        protected async override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)this.Application).CurrentActivity = this;

            base.OnCreate(bundle);

            // Set our view from the "main" layout resource
            SetContentView(Resource.Layout.HistoryActivityDetails);

            /*-------------------------------------------------------------
             * Init  
            -------------------------------------------------------------*/
            Init(this.Intent.GetStringArrayListExtra("HistoryActivityDetailsPath").ToList());
            // Keeps the soft keyboard hidden, since the page has no input fields.
            this.Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            // Locks the page to portrait.
            base.RequestedOrientation = ScreenOrientation.Portrait;

            /*------------------------------------------------------------
             * GET ScheduledActivityListPosition
            -------------------------------------------------------------*/
            _ScheduledHistoryActivityListPosition = Intent.GetIntExtra("ScheduledActivityListPosition", 0);
            // When started with the ids of a list page, the position comes from
            // ActivityListPosition instead. The shared list is also rebuilt here, and the activity
            // is loaded without UILockManager, so no wait dialog shows during this load.
            if (Intent.HasExtra("ActivityListIds"))
            {
                // started by HistoryActivities with its page's ids: load the activity as the old list did before starting this page
                _ScheduledHistoryActivityListPosition = Intent.GetIntExtra("ActivityListPosition", 0);
                // Each id becomes a pair with value 0; only the Key is read in this file. For
                // example, ids [12, 40, 7] at position 1 give three pairs, and activity 40 is
                // loaded.
                Storage.ScheduledActivityList = Intent.GetIntArrayExtra("ActivityListIds").Select(id => new KeyValuePair<int, int>(id, 0)).ToList();
                Storage.CurrentScheduledActivity = await RepoManager.ScheduledActivityRepository.GetScheduledActivity(Storage.ScheduledActivityList[_ScheduledHistoryActivityListPosition].Key);
                Storage.CurrentRunningActivityAdditionalInformation = await RepoManager.ScheduledActivityRepository.GetRunningActivityAdditionalInformation(Storage.CurrentScheduledActivity.ActivityPartecipation);
            }

            /*-------------------------------------------------------------
             * Gesture Detector for horizontal slide
             -------------------------------------------------------------*/
            _GestureDetector = new GestureDetector(this, new SwipeListener(this));

            // Adds a counter and the id to the last path segment. For example, position 1 of 3
            // with id 40 turns "History" into "History 2/3 Id: 40".
            List<string> StrPath = this.Intent.GetStringArrayListExtra("HistoryActivityDetailsPath").ToList();
            StrPath[StrPath.Count - 1] = StrPath[StrPath.Count - 1] + " " + (this._ScheduledHistoryActivityListPosition + 1) + "/" + Storage.ScheduledActivityList.Count + " Id: " + Storage.CurrentScheduledActivity.ScheduledActivityId;
            SetPageTitle(StrPath);

            // Shared layout parameters (full width, content height) for every view added to the
            // body below.
            LinearLayout.LayoutParams Params = new LinearLayout.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.WrapContent
            );

            /*-------------------------------------------------------------
             * Scheduled Activity Name (UGen_TableTextView)
             -------------------------------------------------------------*/
            UGen_TableTextView TTW_ActivityTitle = new UGen_TableTextView(this.ApplicationContext);
            TTW_ActivityTitle.Init(FindViewById<LinearLayout>(Resource.Id.HistoryActivityDetails_LinearLayout_Body), true);
            TTW_ActivityTitle.SetTableSize(1, 1);
            TTW_ActivityTitle.SetElement(0, 0, "TITLE:   ", Storage.CurrentScheduledActivity.ActivityShortDescr);
            TTW_ActivityTitle.SetTextBold(0, 0, true, true);
            // The second separator argument is three eighths of WidthScreen; a 1080 pixel width
            // gives 405.
            TTW_ActivityTitle.SetSeparatorSize(1, 3 * WidthScreen / 8);

            /*--------------------------------------------------------
            * Scheduled Activity Ride or Category (UGen_TableTextView)
            -------------------------------------------------------------*/
            UGen_TableTextView TTW_ActivityRide = new UGen_TableTextView(this.ApplicationContext);
            TTW_ActivityRide.Init(FindViewById<LinearLayout>(Resource.Id.HistoryActivityDetails_LinearLayout_Body), true);
            TTW_ActivityRide.SetTableSize(1, 1);
            // A ride takes precedence over a category. When both are null, no element is set and
            // the row stays empty.
            if (Storage.CurrentScheduledActivity.Ride != null)
            {
                TTW_ActivityRide.SetElement(0, 0, "RIDE:   ", Storage.CurrentScheduledActivity.Ride.Name);
            }
            else if (Storage.CurrentScheduledActivity.Category != null)
            {
                TTW_ActivityRide.SetElement(0, 0, "CATEGORY:   ", Storage.CurrentScheduledActivity.Category.Description);
            }
            TTW_ActivityRide.SetTextBold(0, 0, true, true);
            TTW_ActivityRide.SetSeparatorSize(1, 3 * WidthScreen / 8);

            /*--------------------------------------------------------
             * Scheduled Activity Urgency Code (UGen_TableCheckBox)
             -------------------------------------------------------------*/
            UGen_TableCheckBox TCB_ActivityUrgencyCode = new UGen_TableCheckBox(this.ApplicationContext);
            TCB_ActivityUrgencyCode.Init(FindViewById<LinearLayout>(Resource.Id.HistoryActivityDetails_LinearLayout_Body), true);
            TCB_ActivityUrgencyCode.SetTableSize(1, 1);

            // A 128 dp square bitmap. The circle below is centred at 64 dp with a 64 dp radius, so
            // it exactly fills the square.
            Bitmap bmpClr = Bitmap.CreateBitmap(ConvertDpToPixels(128), ConvertDpToPixels(128), Bitmap.Config.Argb8888);
            Paint p = new Paint();
            p.AntiAlias = true;
            // Reads the urgency colour as three two-digit hex pairs from the start of the string.
            // For example, "FF8000" gives red 255, green 128 and blue 0. The string must have at
            // least six characters, or Substring throws.
            p.Color = new Android.Graphics.Color(
                Convert.ToInt32(Storage.CurrentScheduledActivity.UrgencyCode.Color.Substring(0, 2), 16),
                Convert.ToInt32(Storage.CurrentScheduledActivity.UrgencyCode.Color.Substring(2, 2), 16),
                Convert.ToInt32(Storage.CurrentScheduledActivity.UrgencyCode.Color.Substring(4, 2), 16)
            );
            new Canvas(bmpClr).DrawCircle(ConvertDpToPixels(64), ConvertDpToPixels(64), ConvertDpToPixels(64), p);

            // The coloured circle is shown next to the urgency description.
            TCB_ActivityUrgencyCode.SetElement(0, 0, "PRIORITY:   ", Storage.CurrentScheduledActivity.UrgencyCode.Description + " ", bmpClr, null);
            TCB_ActivityUrgencyCode.SetTextBold(0, 0, true, true);
            TCB_ActivityUrgencyCode.SetSeparatorSize(1, 3 * WidthScreen / 8);


            /*-------------------------------------------------------------
             * Scheduled Activity UILisBtn
            -------------------------------------------------------------*/
            UGen_ListItemButton UILisBtn_Activity = new UGen_ListItemButton(this);
            // This row opens the full activity behind the scheduled one; the handler below builds
            // the request.
            UILisBtn_Activity.Init(FindViewById<LinearLayout>(Resource.Id.HistoryActivityDetails_LinearLayout_Body), false);
            UILisBtn_Activity.SetImageArrow(Resource.Drawable.arrow_right_circle_128);

            UILisBtn_Activity.Set(null, "ACTIVITY DETAILS:", true);
            UILisBtn_Activity.SetTextBold(true, true);
            UILisBtn_Activity.SetSeparatorSize(0, 0);
            // Starts ActivityDetails in a mode where flinging is disabled and the execute button
            // is hidden. It first counts all seven attachment types for the activity.
            UILisBtn_Activity._View.Click += async (object o, EventArgs e) =>
            {
                Intent exchangeData = new Intent(this, typeof(ActivityDetails));
                exchangeData.PutStringArrayListExtra("ActivityDetailsPath", Intent.GetStringArrayListExtra("HistoryActivityDetailsPath").ToList());
                exchangeData.PutExtra("DisableOnFling", true);

                if (Storage.CurrentScheduledActivity != null)
                {
                    List<rides.protocol.Attachment> ActivityAttachmentList = new List<rides.protocol.Attachment>();
                    // Uses ActivityId, so these are the attachments of the base activity.
                    // Attachments tied to the scheduled instance, as used in OpenActivity, are not
                    // included.
                    ActivityAttachmentList = await UILockManager.Execute(RepoManager.ActivityAttachmentRepository.GetAttachmentListFromActivity(Storage.CurrentScheduledActivity.ActivityId));

                    if (ActivityAttachmentList != null)
                    {
                        exchangeData.PutExtra("AttachmentsManualsNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == (int)ConstContent.Manuals));
                        exchangeData.PutExtra("AttachmentsDrawingsNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == (int)ConstContent.Drawings));
                        exchangeData.PutExtra("AttachmentsDocumentsNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == (int)ConstContent.Documents));
                        exchangeData.PutExtra("AttachmentsImagesNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == (int)ConstContent.Images));
                        exchangeData.PutExtra("AttachmentsVideosNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == (int)ConstContent.Videos));
                        exchangeData.PutExtra("AttachmentsFilesNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == (int)ConstContent.Files));
                        exchangeData.PutExtra("AttachmentsAudiosNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == (int)ConstContent.Audios));
                    }
                }
                exchangeData.PutExtra("ActivityDetailsUseExecuteButton", false);
                // ActivityDetails is told to return here; its reply arrives in OnActivityResult.
                exchangeData.PutExtra("PreviousPage", "HistoryActivityDetails");

                this.StartActivityForResult(exchangeData, 0);
                this.OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left);
            };
            FindViewById<LinearLayout>(Resource.Id.HistoryActivityDetails_LinearLayout_Body).AddView(UILisBtn_Activity._View, Params);

            /*------------------------------------------------------------
             * Scheduled Activity Notes
            -------------------------------------------------------------*/
            List<UserNote> UserNoteList = RepoManager.ScheduledActivityRepository.GetAllUserActivityNotes(Storage.CurrentScheduledActivity.ActivityPartecipation);
            // With no notes, the whole notes section is left out.
            if (UserNoteList.Count > 0)
            {
                UGen_TableTextView TTW_ActivityNotes = new UGen_TableTextView(this.ApplicationContext);
                TTW_ActivityNotes.Init(FindViewById<LinearLayout>(Resource.Id.HistoryActivityDetails_LinearLayout_Body), false);
                // One row more than there are notes: row 0 holds the "NOTES:" header and row i
                // holds note i-1. For example, two notes give three rows.
                TTW_ActivityNotes.SetTableSize(UserNoteList.Count + 1, 1, true);
                TTW_ActivityNotes.SetSeparatorSize(1, 3 * WidthScreen / 8);

                TTW_ActivityNotes.SetTextBold(0, 0, true, true);
                TTW_ActivityNotes.SetElement(0, 0, "NOTES:", null);

                for (int i = 1; i < UserNoteList.Count + 1; i++)
                {
                    TTW_ActivityNotes.SetTextStyleTitle(i, 0, Resource.Color.dodgerblue);
                    TTW_ActivityNotes.SetTextBold(i, 0, true, true);
                    // The heading is "FirstName LastName - Date" and the body is the note text.
                    TTW_ActivityNotes.SetElement(i, 0, UserNoteList[i - 1].User.FirstName + " " + UserNoteList[i - 1].User.LastName + " - " + UserNoteList[i - 1].Date,
                                                 UserNoteList[i - 1].Note);

                }

                FindViewById<LinearLayout>(Resource.Id.HistoryActivityDetails_LinearLayout_Body).AddView(TTW_ActivityNotes._View, Params);
            }


            /*------------------------------------------------------------
             * Scheduled Activity Steps
            -------------------------------------------------------------*/
            if (Storage.CurrentRunningActivityAdditionalInformation.ActivitySteps.Count > 0)
            {
                // The STEPS section only appears when the running information holds at least one
                // step state.
                UGen_TableTextView TTV_Steps = new UGen_TableTextView(ApplicationContext);
                TTV_Steps.Init(FindViewById<LinearLayout>(Resource.Id.HistoryActivityDetails_LinearLayout_Body), false);
                TTV_Steps.SetTableSize(1, 1);
                TTV_Steps.SetTextBold(0, 0, true, true);
                TTV_Steps.SetElement(0, 0, "STEPS", null);
                TTV_Steps.SetSeparatorSize(0, 0);
                FindViewById<LinearLayout>(Resource.Id.HistoryActivityDetails_LinearLayout_Body).AddView(TTV_Steps._View, Params);

                /*------------------------------------------------------------
                 * Inflate Step details 
                -------------------------------------------------------------*/
                LayoutInflater inflater = LayoutInflater;
                // With attachToRoot true, Inflate adds the StepDetails layout to the body and
                // returns the body itself, so it sits right after the STEPS header.
                LinearLayout _StepDetails = (LinearLayout)inflater.Inflate(Resource.Layout.StepDetails, FindViewById<LinearLayout>(Resource.Id.HistoryActivityDetails_LinearLayout_Body), true);

                /*------------------------------------------------------------
                 * Draw scheduled activity Steps
                -------------------------------------------------------------*/
                var steps = Storage.CurrentScheduledActivity.ActivitySteps;
                // Step definitions come from the scheduled activity, while their states and notes
                // come from the running information.
                if (steps != null)
                {
                    List<string> _StepsNotes = new List<string>();

                    int i;
                    List<UGen_ListItemButton> listSteps = new List<UGen_ListItemButton>();

                    for (i = 0; i < steps.Count; i++)
                    {
                        // Matches each definition to its state by ActivityStepId rather than by
                        // position. A step with no matching state makes SS null, so every step
                        // needs a state.
                        rides.protocol.StepState SS = Storage.CurrentRunningActivityAdditionalInformation.ActivitySteps.Find(state => state.ActivityStepId == steps[i].ActivityStepId);
                        // Notes are collected in loop order, so _StepsNotes[i] belongs to step i
                        // when the arrow handler reads it.
                        _StepsNotes.Add(SS.Note);

                        UGen_ListItemButton ActivityStep = new UGen_ListItemButton(this);
                        ActivityStep.Init(FindViewById<LinearLayout>(Resource.Id.HistoryActivityDetails_LinearLayout_Body), false);
                        ActivityStep.SetBody((i + 1) + ") " + steps[i].ShortDescr);
                        ActivityStep.ShowCheckBox_RL(true);
                        ActivityStep.ShowCheckBox_RR(true);

                        // Pass ticks the left checkbox and Fail ticks the right one. None, and any
                        // value not listed, leaves both unticked.
                        switch (SS.State)
                        {
                            case rides.protocol.StepCheckState.None:
                            default:
                                ActivityStep.SetCheckBox_RL(false);
                                ActivityStep.SetCheckBox_RR(false);
                                break;
                            case rides.protocol.StepCheckState.Pass:
                                ActivityStep.SetCheckBox_RL(true);
                                break;
                            case rides.protocol.StepCheckState.Fail:
                                ActivityStep.SetCheckBox_RR(true);
                                break;
                        }

                        // The checkboxes only show the recorded result; they cannot be changed on
                        // this page.
                        ActivityStep.CheckBoxEnable = false;

                        ActivityStep.SetImageArrow(Resource.Drawable.arrow_right_circle_128);
                        // A step with a note gets an orange arrow that opens the note. Any other
                        // step gets a grey arrow with no click handler.
                        if (Storage.CurrentRunningActivityAdditionalInformation.ActivitySteps[i].Note != null && Storage.CurrentRunningActivityAdditionalInformation.ActivitySteps[i].Note.Length != 0)
                        {
                            ActivityStep.SetArrowColor(Resource.Color.orange);
                            // i is declared outside the loop, so a lambda that captured it would
                            // see its final value. Copying it gives each handler its own index.
                            int position = i;
                            ActivityStep._View.FindViewById<ImageView>(Resource.Id.Gen_ListItemButton_Arrow).Click += (object s, EventArgs arg) =>
                            {
                                Intent exchData = new Intent(this, typeof(EditTextPage));
                                exchData.PutStringArrayListExtra("EditTextPage_Path", this.Intent.GetStringArrayListExtra("HistoryActivityDetailsPath").ToList());
                                // Opens EditTextPage without a save button, so the note is shown
                                // read-only.
                                exchData.PutExtra("EditTextPage_SaveButton", false);
                                exchData.PutExtra("EditTextPage_SubjectPosition", position);
                                exchData.PutExtra("EditTextPage_Title", "STEP");
                                exchData.PutExtra("EditTextPage_Subtitle", ActivityStep.GetBody());
                                exchData.PutExtra("EditTextPage_BodyText", _StepsNotes[position]);
                                exchData.PutExtra("PreviousPage", "HistoryActivityDetails");
                                this.StartActivityForResult(exchData, 0);
                                this.OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left);
                            };

                        }
                        else
                        {
                            ActivityStep.SetArrowColor(Resource.Color.darkLightGray);
                        }
                        ActivityStep.ShowBorder(false);
                        ActivityStep.SetSeparatorSize(1, 3 * WidthScreen / 8);

                        FindViewById<LinearLayout>(Resource.Id.HistoryActivityDetails_LinearLayout_Body).AddView(ActivityStep._View, Params);
                        listSteps.Add(ActivityStep);
                    }
                }//if steps != null 
            }//if steps.count > 0
            //------------------------------------------------------------------END STEP

            /*-------------------------------------------------------------
             * Scheduled Activity Attachments (UGen_TableButtons)
             -------------------------------------------------------------*/
            UGen_TableButtons TBTN_Attachments = new UGen_TableButtons(this.ApplicationContext);
            TBTN_Attachments.Init(FindViewById<LinearLayout>(Resource.Id.HistoryActivityDetails_LinearLayout_Body), false);
            TBTN_Attachments.SetTableSize(1, 4);
            TBTN_Attachments.SetTitle("ATTACHMENTS:");
            TBTN_Attachments.SetTitleBold(true);

            int _ImagesNumber = Intent.GetIntExtra("AttachmentsImagesNumber", 0);
            ImageView IM_Images = new ImageView(this);
            // Opens the attachment list for images of the scheduled activity, passing the count
            // read above, with adding turned off.
            IM_Images.Click += (object s, EventArgs arg) =>
            {
                Intent exchData = new Intent(this, typeof(ActivityAttachments));
                exchData.PutStringArrayListExtra("ActivityAttachmentsPath", Intent.GetStringArrayListExtra("HistoryActivityDetailsPath").ToList());
                exchData.PutExtra("PreviousPage", "ActivityDetails");
                exchData.PutExtra("AttachmentsType", (int)ConstContent.Images);
                exchData.PutExtra("AttachmentsNumber", _ImagesNumber);
                exchData.PutExtra("IsAttachmentFromScheduledActivity", true);
                exchData.PutExtra("CanAddAttachment", false);

                this.StartActivityForResult(exchData, 0);
                this.OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left);
            };
            TBTN_Attachments.SetElement(0, 0, Resource.Drawable.ico_images_128, "Images");
            // A count of 0 shows a grey "+"; any other count shows the number in orange, for
            // example "3".
            if (_ImagesNumber == 0)
            {
                TBTN_Attachments.SetImageNumber(0, 0, "+", IM_Images, Resource.Color.darkLightGray);
            }
            else
            {
                TBTN_Attachments.SetImageNumber(0, 0, _ImagesNumber.ToString(), IM_Images, Resource.Color.orange);
            }

            int _VideosNumber = Intent.GetIntExtra("AttachmentsVideosNumber", 0);
            ImageView IM_Videos = new ImageView(this);
            // Same as the image button, for videos in column 1.
            IM_Videos.Click += (object s, EventArgs arg) =>
            {
                Intent exchData = new Intent(this, typeof(ActivityAttachments));
                exchData.PutStringArrayListExtra("ActivityAttachmentsPath", Intent.GetStringArrayListExtra("HistoryActivityDetailsPath").ToList());
                exchData.PutExtra("PreviousPage", "ActivityExecute");
                exchData.PutExtra("AttachmentsType", (int)ConstContent.Videos);
                exchData.PutExtra("AttachmentsNumber", _VideosNumber);
                exchData.PutExtra("IsAttachmentFromScheduledActivity", true);
                exchData.PutExtra("CanAddAttachment", false);

                this.StartActivityForResult(exchData, 0);
                this.OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left);
            };
            TBTN_Attachments.SetElement(0, 1, Resource.Drawable.ico_video_128, "Videos");

            if (_VideosNumber == 0)
            {
                TBTN_Attachments.SetImageNumber(0, 1, "+", IM_Videos, Resource.Color.darkLightGray);
            }
            else
            {
                TBTN_Attachments.SetImageNumber(0, 1, _VideosNumber.ToString(), IM_Videos, Resource.Color.orange);
            }

            int _AudiosNumber = Intent.GetIntExtra("AttachmentsAudiosNumber", 0);
            ImageView IM_Audios = new ImageView(this);
            // Same pattern, for audios in column 2.
            IM_Audios.Click += (object s, EventArgs arg) =>
            {
                Intent exchData = new Intent(this, typeof(ActivityAttachments));
                exchData.PutStringArrayListExtra("ActivityAttachmentsPath", Intent.GetStringArrayListExtra("HistoryActivityDetailsPath").ToList());
                exchData.PutExtra("PreviousPage", "ActivityExecute");
                exchData.PutExtra("AttachmentsType", (int)ConstContent.Audios);
                exchData.PutExtra("AttachmentsNumber", _AudiosNumber);
                exchData.PutExtra("IsAttachmentFromScheduledActivity", true);
                exchData.PutExtra("CanAddAttachment", false);

                this.StartActivityForResult(exchData, 0);
                this.OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left);
            };
            TBTN_Attachments.SetElement(0, 2, Resource.Drawable.ico_audio_128, "Audios");

            if (_AudiosNumber == 0)
            {
                TBTN_Attachments.SetImageNumber(0, 2, "+", IM_Audios, Resource.Color.darkLightGray);
            }
            else
            {
                TBTN_Attachments.SetImageNumber(0, 2, _AudiosNumber.ToString(), IM_Audios, Resource.Color.orange);
            }

            int _FilesNumber = Intent.GetIntExtra("AttachmentsFilesNumber", 0);
            ImageView IM_Files = new ImageView(this);
            // Same pattern, for files in column 3.
            IM_Files.Click += (object s, EventArgs arg) =>
            {
                Intent exchData = new Intent(this, typeof(ActivityAttachments));
                exchData.PutStringArrayListExtra("ActivityAttachmentsPath", Intent.GetStringArrayListExtra("HistoryActivityDetailsPath").ToList());
                exchData.PutExtra("PreviousPage", "ActivityExecute");
                exchData.PutExtra("AttachmentsType", (int)ConstContent.Files);
                exchData.PutExtra("AttachmentsNumber", _FilesNumber);
                exchData.PutExtra("IsAttachmentFromScheduledActivity", true);
                exchData.PutExtra("CanAddAttachment", false);

                this.StartActivityForResult(exchData, 0);
                this.OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left);
            };
            TBTN_Attachments.SetElement(0, 3, Resource.Drawable.ico_file_128, "Files");

            if (_FilesNumber == 0)
            {
                TBTN_Attachments.SetImageNumber(0, 3, "+", IM_Files, Resource.Color.darkLightGray);
            }
            else
            {
                TBTN_Attachments.SetImageNumber(0, 3, _FilesNumber.ToString(), IM_Files, Resource.Color.orange);
            }

            TBTN_Attachments.SetSeparatorSize(2, 0);
            // Added last, so the attachments appear at the bottom of the body.
            FindViewById<LinearLayout>(Resource.Id.HistoryActivityDetails_LinearLayout_Body).AddView(TBTN_Attachments._View, Params);
        }

        /// <summary>
        /// Every child page is started with request code 0, so only the returned data matters.
        /// GuiHelper applies the transition first; then a string "Translation" extra can override
        /// it with a slide from the top or from the left.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (data != null)
            {
                GuiHelper.ExecuteTransition(this, data); // EditTextPage and ActivityAttachments answer an int "Transition", ActivityDetails a string "Translation"
                if (data.GetStringExtra("Translation") == "TopToBottom")
                {
                    this.OverridePendingTransition(Resource.Animation.slide_in_top, Resource.Animation.slide_out_bottom);
                }
                else if (data.GetStringExtra("Translation") == "LeftToRight")
                {
                    this.OverridePendingTransition(Resource.Animation.slide_in_left, Resource.Animation.slide_out_right);
                }

                // A child returning to the main menu closes this page too and passes "MainMenu"
                // on, so the stack unwinds level by level.
                if (data.GetStringExtra("PreviousPage") == "MainMenu")
                {
                    this.OnBack("MainMenu");
                }
            }
        }

        /*
         * Gesture Detektor for horizontal slide
         */
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            // Touches that arrive before OnCreate builds the detector go straight to the views.
            if (_GestureDetector != null)
            {
                // A consumed fling stops the event here. Taps and scrolls still reach the views,
                // because SwipeListener leaves those callbacks at their defaults.
                if (_GestureDetector.OnTouchEvent(e))
                    // If the gesture detektor does eat the touch event block this event!
                    return true;
            }
            return base.DispatchTouchEvent(e);
        }

        /// <summary>
        /// Marks any touch that reaches the activity itself as handled.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            return true;
        }

        /// <summary>
        /// These interface members belong to the activity itself. The detector built in OnCreate is
        /// given a SwipeListener, so it calls that listener's callbacks, not these.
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

        //Lock
        public override void Activity_OnBusy(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Only changes to the IsBusy property are handled; all other property notifications
            // are ignored.
            if (args.PropertyName == Common.GetPropertyName(() => UILockManager.IsBusy))
            {
                // A sender that is not a UILockManager casts to null, which leads to the hide
                // branch below.
                var UILockManager = sender as UILockManager;
                if (UILockManager != null && UILockManager.IsBusy)
                {
                    PresentationManager.ShowWaitDialog(this, "Busy", "Retrieving ....", false);
                }
                else
                {
                    PresentationManager.HideWaitDialog();
                }
                if (UILockManager != null)
                {
                    // After each busy change, any error the lock manager holds is shown as a long
                    // toast.
                    string errorMesssage = UILockManager.ErrorMessage;
                    if (!String.IsNullOrEmpty(errorMesssage))
                    {
                        Toast.MakeText(this, errorMesssage, ToastLength.Long).Show();
                    }
                }
            }
        }
    }
}
