/*
 * Runs the screen on which a user carries out one scheduled activity. OnCreate builds, in display
 * order, a read-only header, notes from other users, the user's own notes, a step list with two
 * mutually exclusive check boxes per step, the time spent, four attachment counters, and Finish
 * and Pause buttons. State is shared through the static Storage object, which must already hold
 * CurrentScheduledActivity and CurrentRunningActivityAdditionalInformation. Child pages return
 * through OnActivityResult, which updates notes, step notes and pending attachment lists. The back
 * key, swipes, Finish and Pause then send pending changes through SaveActivityExecuteChanges and
 * end with SetResult and Finish.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Util;
using Android.Webkit;
using Android.Widget;
using Android.Graphics;
using Android.Content;
using Android.Views;
using Android.Text;
using Android.Views.InputMethods;
using Java.IO;
using System.Threading.Tasks;
using System.Xml.Linq;
using Briteria.Utils;
using Briteria.BusinessLogic;
using Briteria.Resources.Utils;
using Briteria.Resources.UserControls;
using Briteria.UserInterface.Resources.pages;
using Briteria.UserInterface.Resources.Services;
using Briteria.UserInterface.Resources.Receivers;
using Briteria.UserInterface.Resources.Utils;
using Briteria.DataBuffer;
using System.Linq;
using Briteria.Resources.Pages;
using Briteria.UIEntities.Entities;
using Briteria.UIEntities.Entities.Enum;

namespace Briteria.Resources.Pages
{
    /// <summary>
    /// This activity implements GestureDetector.IOnGestureListener, but the detector it builds in
    /// OnCreate is given the nested SwipeListener, so swipe handling lives there. Every handler
    /// that changes data checks _IsConnected first and shows Alert instead of acting while offline.
    /// Server calls are wrapped in UILockManager.Execute, whose busy and error changes are shown by
    /// Activity_OnBusy at the end of the class.
    /// </summary>
    [Activity(Label = "Execute Activity", Icon = "@drawable/BriteriaLogo", Theme = "@style/Theme.NoTitle")]
    class ActivityExecute : UActivity, GestureDetector.IOnGestureListener
    {
        /// <summary>
        /// Attachments tracked on this screen. OnCreate adds one entry per attachment already
        /// stored for the scheduled activity, of any content type, flagged as uploaded. A camera
        /// capture or an images-page return adds a new image entry flagged as not uploaded. Entries
        /// are flagged deleted rather than removed, so every count filters on !deleted. A save
        /// uploads only image entries that are neither uploaded nor deleted, then flags them as
        /// uploaded so a later save skips them.
        /// </summary>
        private List<LocalAttachmentManager> attachmentPresent = new List<LocalAttachmentManager>();
        /// <summary>
        /// Request code for the camera capture started by a long press on a step's arrow image.
        /// Every other child page is started with request code 0 and is handled by the default
        /// branch of the switch in OnActivityResult.
        /// </summary>
        public const int PICTURE_FROM_STEP = 100;
        /// <summary>
        /// Prepared when the camera is launched and completed when its result arrives. It is a
        /// single field, so if a second capture starts before the first result arrives, the second
        /// one replaces the first.
        /// </summary>
        private LocalAttachmentManager PicStepAdding;
        /// <summary>
        /// Step definitions of the activity. Index i here matches index i in _ListSteps,
        /// _StepsChecked and _StepsNotes, because one loop in OnCreate fills all four.
        /// </summary>
        private List<rides.protocol.ActivityStep> steps;
        private UGen_EditText _ActivityMyNotes;
        private List<UGen_ListItemButton> _ListSteps;
        /// <summary>
        /// Holds one value per step: true means the left box is ticked (LeftCheck), false means the
        /// right box (RightCheck), and null means neither (OffCheck). CheckAllStepsIsPopulated
        /// allows Finish only when no entry is null.
        /// </summary>
        private List<bool?> _StepsChecked;
        /// <summary>
        /// These EditTexts are not added to the layout. They hold each step's note text, which is
        /// shown in EditTextPage, saved in OnActivityResult and sent in bulk by the continuation
        /// overload of SaveActivityExecuteChanges.
        /// </summary>
        private List<EditText> _StepsNotes;
        private UGen_TableButtons _ActivityAddAttachments;
        /// <summary>
        /// Each counter starts from an intent extra that the caller sets. For videos, audios and
        /// files, the button shows this server count plus the length of the matching pending list
        /// below. Images are counted from attachmentPresent instead once they change.
        /// </summary>
        private int _ImagesNumber;
        private int _VideosNumber;
        private IList<string> _AttachmentVideos;
        private int _AudiosNumber;
        private IList<string> _AttachmentAudios;
        private int _FilesNumber;
        private IList<string> _AttachmentFiles;
        /// <summary>
        /// Index of this scheduled activity in Storage.ScheduledActivityList. It is used for the
        /// "n/m" page title, for Pause to update the list entry's state, and for swipe navigation
        /// to a neighbour.
        /// </summary>
        private int _ScheduledActivityListPosition;
        private List<int> PicStepIndex;
        /// <summary>
        /// Capture context for the camera. These fields are written in the long-press handler and
        /// read in OnActivityResult, because the handler's local variables are gone by the time the
        /// camera returns. ActivityStepOrder is the step's list position, and ActivityStepId is its
        /// server step id.
        /// </summary>
        private Java.IO.File _File;
        private int ActivityStepId;
        private int ActivityStepOrder;
        private int StepImageNumber;
        /// <summary>
        /// Starts from the shared connection flag and is updated afterwards through IsConnected.
        /// SwipeListener reads Storage.ConnectionPresent directly instead of this field.
        /// </summary>
        private bool _IsConnected = Storage.ConnectionPresent;
        /// <summary>
        /// Whether the current user is already recorded as a participant. OnCreate loads it, and
        /// CheckStepStatus sets it after its first participation call so that later step clicks
        /// skip that call.
        /// </summary>
        private bool Participated;
        private GestureDetector _GestureDetector;
        /// <summary>
        /// Config.xml in the configuration folder. GetCompressValue reads it after each step
        /// picture to decide whether the JPEG is recompressed.
        /// </summary>
        private string configPath = System.IO.Path.Combine(RRConstants.ConfigFolderPath, "Config.xml");

        /// <summary>
        /// Swipe continuation. It moves the list position by one, loads that neighbour into
        /// Storage.CurrentScheduledActivity, counts its attachments into extras, and finishes with
        /// the position and a slide direction in the result. SwipeListener has already checked the
        /// bounds. For example, at position 2 a previous swipe gives position 1 and LeftToRight,
        /// and a next swipe gives position 3 and RightToLeft. The boolean return is only there to
        /// fit the Func&lt;bool, Task&lt;bool&gt;&gt; signature.
        /// </summary>
        private async Task<bool> OpenScheduledActivity(bool isPreviousScheduledActivity)
        {
            Intent changePage = new Intent();

            if (isPreviousScheduledActivity)
            {
                _ScheduledActivityListPosition--;
                changePage.PutExtra("TranslationForNextPage", "LeftToRight");
            }
            else
            {
                _ScheduledActivityListPosition++;
                changePage.PutExtra("TranslationForNextPage", "RightToLeft");
            }

            changePage.PutExtra("ScheduledActivityListPosition", _ScheduledActivityListPosition);

            // The shared current activity is replaced before this page finishes. Anything that
            // reads Storage.CurrentScheduledActivity afterwards sees the neighbour, not the
            // activity this page was built for.
            Storage.CurrentScheduledActivity = await UILockManager.Execute(RepoManager.ScheduledActivityRepository.GetScheduledActivity(Storage.ScheduledActivityList[_ScheduledActivityListPosition].Key));

            if (Storage.CurrentScheduledActivity != null)
            {
                List<rides.protocol.Attachment> ActivityAttachmentList = new List<rides.protocol.Attachment>();

                // A running activity takes its attachments from the scheduled instance. Any other
                // state takes them from the activity definition.
                if (Storage.CurrentScheduledActivity.State == rides.protocol.ActivityState.Running)
                {
                    ActivityAttachmentList = await UILockManager.Execute(RepoManager.ActivityAttachmentRepository.GetAttachmentListFromScheduledActivity(Storage.CurrentScheduledActivity.ScheduledActivityId));
                }
                else
                {
                    ActivityAttachmentList = await UILockManager.Execute(RepoManager.ActivityAttachmentRepository.GetAttachmentListFromActivity(Storage.CurrentScheduledActivity.Activity.ActivityId));

                }

                // The state checked here is the one cached in the list entry's Value. When it is
                // not running, counts for content ids 1 to 3 go under the manuals, drawings and
                // documents keys. When it is running, the neighbour's running information is
                // loaded into Storage instead, and OnCreate reads it from there.
                if (Storage.ScheduledActivityList[_ScheduledActivityListPosition].Value != (int)rides.protocol.ActivityState.Running)
                {
                    if (ActivityAttachmentList != null)
                    {
                        changePage.PutExtra("AttachmentsManualsNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 1));
                        changePage.PutExtra("AttachmentsDrawingsNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 2));
                        changePage.PutExtra("AttachmentsDocumentsNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 3));
                    }

                }
                else
                {
                    Storage.CurrentRunningActivityAdditionalInformation = await UILockManager.Execute(RepoManager.ScheduledActivityRepository.GetRunningActivityAdditionalInformation(Storage.CurrentScheduledActivity.ActivityPartecipation));
                }


                // These counts are sent in both branches. For example, a list with two attachments
                // of content id 4 and one of id 7 gives AttachmentsImagesNumber 2,
                // AttachmentsAudiosNumber 1, and 0 for ids 5 and 6. These are the keys that
                // OnCreate reads to start its counters.
                if (ActivityAttachmentList != null)
                {
                    changePage.PutExtra("AttachmentsImagesNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 4));
                    changePage.PutExtra("AttachmentsVideosNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 5));
                    changePage.PutExtra("AttachmentsFilesNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 6));
                    changePage.PutExtra("AttachmentsAudiosNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 7));
                }

            }

            // The result code is Canceled even though this is navigation. The position and
            // translation extras carry the information.
            SetResult(Result.Canceled, changePage);
            Finish();

            return true;
        }

        /// <summary>
        /// Gives the base class the id of the container that OnCreate fills with controls.
        /// </summary>
        protected override int TopLayoutResourceId()
        {
            return Resource.Id.ActivityExecuteTopLayout;
        }

        /// <summary>
        /// The public back path never raises the pending-change flag. An explicit page name passed
        /// here overrides the one this page was started with.
        /// </summary>
        public override void OnBack(string previousPage = null)
        {
            OnBack(false, previousPage);
        }

        /// <summary>
        /// Has the Func&lt;bool, Task&lt;bool&gt;&gt; shape, so the back key can pass it as the
        /// continuation to SaveActivityExecuteChanges. The boolean says whether anything was saved,
        /// and it decides whether the shared list is flagged as changed.
        /// </summary>
        private async Task<bool> OnBack(bool saveActivityExecuteChanges)
        {
            OnBack(saveActivityExecuteChanges, null);
            return true;
        }

        /// <summary>
        /// Builds the result that the calling page receives and finishes. The shared flag is raised
        /// only when a save happened. PreviousPage is the argument when given, and otherwise the
        /// value this page received. The slide direction is always LeftToRight.
        /// </summary>
        private void OnBack(bool saveActivityExecuteChanges, string previousPage = null)
        {
            Intent returnExchangeData = new Intent();
            
            if(saveActivityExecuteChanges)
            {
                Storage.ActivitiesPendingChangeScheduledActivityList = true;
            }
            if (previousPage != null)
            {
                returnExchangeData.PutExtra("PreviousPage", previousPage);
            }
            else
            {
                returnExchangeData.PutExtra("PreviousPage", Intent.GetStringExtra("PreviousPage"));
            }

            returnExchangeData.PutExtra("Translation", "LeftToRight");
            SetResult(Result.Canceled, returnExchangeData);
            Finish();
        }

        /// <summary>
        /// Called when the selected time changes. It shows the time as HH:mm, padded with zeros
        /// (hour 9 and minute 5 show as "09:05"), and saves hour, minute and the current notes
        /// body. It then copies the time into Storage, so IsThereAnyModificationNotSaved no longer
        /// sees the time as changed. While offline, the display is left as it was.
        /// </summary>
        protected override async void UpdateDateTimeDisplay()
        {
            if (!_IsConnected)
            {
                Alert();
                return;
            }

            FindViewById<TextView>(Resource.Id.ActivityExecute_SelectTime).Text =
                _StartDateTime.Hour.ToString().PadLeft(2, '0') + ":" + _StartDateTime.Minute.ToString().PadLeft(2, '0');

            await UILockManager.Execute(RepoManager.ScheduledActivityRepository.SetSchedActivityPartecipationDetail(
                Storage.CurrentScheduledActivity.ScheduledActivityId,
                new int?(_StartDateTime.Hour),
                new int?(_StartDateTime.Minute),
                _ActivityMyNotes.GetBody()));

            Storage.CurrentRunningActivityAdditionalInformation.TimeSpent = _StartDateTime;
        }

        /// <summary>
        /// refreshNetworkStatus runs after base.OnResume, so the connection state is checked again
        /// each time the page comes back to the foreground.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            Receivers.BR.updateReceiverContext(this);

            refreshNetworkStatus();
        }

        /// <summary>
        /// The only setter for _IsConnected besides its initialiser.
        /// </summary>
        public void IsConnected(bool connected)
        {
            _IsConnected = connected;
        }

        /// <summary>
        /// Shows a one-button notice. Callers return right after calling it, so the action that was
        /// attempted is dropped, not queued. The OK handler adds no behaviour of its own.
        /// </summary>
        private void Alert()
        {
            Button cancelButton = new Button(this);
            cancelButton.Text = "OK";

            UAlertDialog DialogReconnection = new UAlertDialog(this, Resource.Drawable.Icon_Blank, "Wifi Connection Missing !", cancelButton, false);

            cancelButton.Click += (s2, a2) =>
            {
            };
        }

        /// <summary>
        /// Precondition: Storage.CurrentScheduledActivity and
        /// Storage.CurrentRunningActivityAdditionalInformation are both set, and the intent carries
        /// ActivityExecutePath. TimeSpent is read from the running information without a null check
        /// near the end. Controls appear in the order they are added to the top layout, so moving a
        /// block here moves it on screen.
        /// </summary>
        protected override async void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)Application).CurrentActivity = this;
            
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.ActivityExecuteLayout);

            // GetStringArrayListExtra is followed directly by ToList, so starting this page
            // without ActivityExecutePath fails here.
            base.Init(Intent.GetStringArrayListExtra("ActivityExecutePath").ToList());

            // StateAlwaysHidden keeps the soft keyboard closed when the page opens. Notes are
            // edited on EditTextPage, not in place.
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            _ScheduledActivityListPosition = Intent.GetIntExtra("ScheduledActivityListPosition", 0);

            // OnCreate is async void, so at this await control returns to the framework. The rest
            // of the page, including the gesture detector and all controls, is built only when the
            // participation lookup completes.
            Participated = await UILockManager.Execute(RepoManager.ScheduledActivityRepository.IsSchedActPartecipationSetToUser(Storage.CurrentScheduledActivity.ScheduledActivityId));

            _GestureDetector = new GestureDetector(this, new SwipeListener(this));

            List<string> PathToShow = Intent.GetStringArrayListExtra("ActivityExecutePath").ToList();
            
            // The counter is added only when there is more than one scheduled activity to swipe
            // between. For example, a last path element "Execute", position 2 in a list of 5, and
            // id 731 give "Execute 3/5 Id: 731".
            if (Storage.ScheduledActivityList != null && Storage.ScheduledActivityList.Count > 1)
            {
                PathToShow[PathToShow.Count -1] = PathToShow[PathToShow.Count - 1] + " " + (_ScheduledActivityListPosition + 1) + "/" + Storage.ScheduledActivityList.Count + " Id: " + Storage.CurrentScheduledActivity.ScheduledActivityId;
            }
            
            SetPageTitle(PathToShow);

            // -1 and -2 are Android's MATCH_PARENT and WRAP_CONTENT, so each row added with these
            // parameters fills the width and wraps its height.
            LinearLayout.LayoutParams _ExecuteLP = new LinearLayout.LayoutParams(-1, -2);

            UGen_TableTextView _ActivityShortDescription = new UGen_TableTextView(this.ApplicationContext);
            _ActivityShortDescription.Init(FindViewById<LinearLayout>(Resource.Id.ActivityExecuteTopLayout), true);
            _ActivityShortDescription.SetTableSize(1, 1);

            _ActivityShortDescription.SetElement(0, 0, "TITLE:   ",
                Storage.CurrentScheduledActivity.Activity.ShortDescr);

            _ActivityShortDescription.SetTextBold(0, 0, true, true);
            // The separator size is three eighths of the screen width. A 1080-pixel screen gives
            // 405, and the same value is used for most rows below.
            _ActivityShortDescription.SetSeparatorSize(1, (int)(3 * _WidthScreen / 8));

            UGen_TableTextView _ActivityCategoryRide = new UGen_TableTextView(this.ApplicationContext);
            _ActivityCategoryRide.Init(FindViewById<LinearLayout>(Resource.Id.ActivityExecuteTopLayout), true);
            _ActivityCategoryRide.SetTableSize(1, 1);

            // The default label is overwritten. A ride takes precedence over a category. If the
            // activity has neither, the row keeps "CATEGORY/RIDE:" with an empty value.
            _ActivityCategoryRide.SetElement(0, 0, "CATEGORY/RIDE:   ", string.Empty);
            if (Storage.CurrentScheduledActivity.Activity.Ride != null)
            {
                _ActivityCategoryRide.SetElement(0, 0, "RIDE:   ", Storage.CurrentScheduledActivity.Activity.Ride.Name);
            }
            else if (Storage.CurrentScheduledActivity.Activity.Category != null)
            {
                _ActivityCategoryRide.SetElement(0, 0, "CATEGORY:   ", Storage.CurrentScheduledActivity.Activity.Category.Description);
            }

            _ActivityCategoryRide.SetTextBold(0, 0, true, true);
            _ActivityCategoryRide.SetSeparatorSize(1, (int)(3 * _WidthScreen / 8));

            UGen_TableCheckBox _ActivityColourDescription = new UGen_TableCheckBox(this.ApplicationContext);
            _ActivityColourDescription.Init(FindViewById<LinearLayout>(Resource.Id.ActivityExecuteTopLayout), true);
            _ActivityColourDescription.SetTableSize(1, 1);

            // Draws a 128 dp square with a circle of radius 64 dp centred at (64, 64) dp, so the
            // circle exactly fills the square.
            Bitmap bitmap = Bitmap.CreateBitmap(ConvertDpToPixels(128), ConvertDpToPixels(128), Bitmap.Config.Argb8888);

            Paint paint = new Paint();
            paint.AntiAlias = true;
            // The urgency colour is read as three hex pairs for red, green and blue. For example,
            // "FF8000" gives 255, 128 and 0. A colour string shorter than six characters makes
            // Substring throw.
            paint.Color = new Color(Convert.ToInt32(Storage.CurrentScheduledActivity.Activity.UrgencyCode.Color.Substring(0, 2), 16),
                Convert.ToInt32(Storage.CurrentScheduledActivity.Activity.UrgencyCode.Color.Substring(2, 2), 16),
                Convert.ToInt32(Storage.CurrentScheduledActivity.Activity.UrgencyCode.Color.Substring(4, 2), 16));

            new Canvas(bitmap).DrawCircle(ConvertDpToPixels(64), ConvertDpToPixels(64), ConvertDpToPixels(64), paint);

            _ActivityColourDescription.SetElement(0, 0, "PRIORITY:   ", Storage.CurrentScheduledActivity.Activity.UrgencyCode.Description + " ", bitmap);

            _ActivityColourDescription.SetTextBold(0, 0, true, true);
            _ActivityColourDescription.SetSeparatorSize(1, (int)(3 * _WidthScreen / 8));

            // The details row opens ActivityDetails and is added right after the priority row.
            UGen_ListItemButton ActivityBackgroundButton = new UGen_ListItemButton(this);
            ActivityBackgroundButton.Init(FindViewById<LinearLayout>(Resource.Id.ActivityExecuteTopLayout), false);
            ActivityBackgroundButton.SetImageArrow(Resource.Drawable.Image2_Celo);
            ActivityBackgroundButton.Set(null, "ACTIVITY DETAILS", true);
            ActivityBackgroundButton.SetTextBold(true, true);
            ActivityBackgroundButton.SetSeparatorSize(0, 0);
            ((LinearLayout)ActivityBackgroundButton._View).Click += async(o, e) =>
            {
                if (!_IsConnected)
                {
                    Alert();
                    return;
                }

                // Counts here come from attachments of both the activity and the scheduled
                // instance. The flags passed tell the details page not to offer its execute button
                // and turn off its fling handling.
                Intent exchangeData = new Intent(this, typeof(ActivityDetails));
                exchangeData.PutStringArrayListExtra("ActivityDetailsPath", Intent.GetStringArrayListExtra("ActivityExecutePath").ToList());
                exchangeData.PutExtra("DisableOnFling", true);
                if (Storage.CurrentScheduledActivity != null)
                {
                    List<rides.protocol.Attachment> ActivityAttachmentList = new List<rides.protocol.Attachment>();

                    ActivityAttachmentList = await UILockManager.Execute(RepoManager.ActivityAttachmentRepository.GetAttachmentListFromBoth(Storage.CurrentScheduledActivity.Activity.ActivityId, Storage.CurrentScheduledActivity.ScheduledActivityId));

                    if (ActivityAttachmentList != null)
                    {
                        exchangeData.PutExtra("AttachmentsManualsNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 1));
                        exchangeData.PutExtra("AttachmentsDrawingsNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 2));
                        exchangeData.PutExtra("AttachmentsDocumentsNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 3));
                        exchangeData.PutExtra("AttachmentsImagesNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 4));
                        exchangeData.PutExtra("AttachmentsVideosNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 5));
                        exchangeData.PutExtra("AttachmentsFilesNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 6));
                        exchangeData.PutExtra("AttachmentsAudiosNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 7));
                    }
                }
                exchangeData.PutExtra("ActivityDetailsUseExecuteButton", false);
                exchangeData.PutExtra("PreviousPage", "ActivityExecute");
                StartActivityForResult(exchangeData, 0);

                OverridePendingTransition(Resource.Animation.right_in, Resource.Animation.left_out);
            };

            ((ViewGroup)FindViewById<LinearLayout>(Resource.Id.ActivityExecuteTopLayout)).AddView(ActivityBackgroundButton._View, _ExecuteLP);

            // Builds one table of other users' notes, with one row per note plus a header row. For
            // example, two notes give three rows. Row i shows note i-1 with "First Last - Date" as
            // the title and the note text as the body.
            if (Storage.CurrentRunningActivityAdditionalInformation != null)
            {
                if (Storage.CurrentRunningActivityAdditionalInformation.OtherActivityNotes.Count > 0)
                {
                    UGen_TableTextView _ActivityExecuteOthersNotes = new UGen_TableTextView(this.ApplicationContext);
                    _ActivityExecuteOthersNotes.Init(FindViewById<LinearLayout>(Resource.Id.ActivityExecuteTopLayout), false);
                    _ActivityExecuteOthersNotes.SetTableSize(Storage.CurrentRunningActivityAdditionalInformation.OtherActivityNotes.Count + 1, 1, true);
                    _ActivityExecuteOthersNotes.SetSeparatorSize(1, (int)(3 * _WidthScreen / 8));

                    _ActivityExecuteOthersNotes.SetTextBold(0, 0, true, true);
                    _ActivityExecuteOthersNotes.SetElement(0, 0, "PREVIOUS NOTES:");

                    for (int i = 1; i < Storage.CurrentRunningActivityAdditionalInformation.OtherActivityNotes.Count + 1; i++)
                    {
                        _ActivityExecuteOthersNotes.SetTextStyleTitle(i, 0, Resource.Style.TextViewStyleVerySmall);
                        _ActivityExecuteOthersNotes.SetTextBold(i, 0, true, true);
                        _ActivityExecuteOthersNotes.SetElement(i, 0, Storage.CurrentRunningActivityAdditionalInformation.OtherActivityNotes[i - 1].User.FirstName + " " + Storage.CurrentRunningActivityAdditionalInformation.OtherActivityNotes[i - 1].User.LastName + " - " + Storage.CurrentRunningActivityAdditionalInformation.OtherActivityNotes[i - 1].Date,
                            Storage.CurrentRunningActivityAdditionalInformation.OtherActivityNotes[i - 1].Note);
                    }

                    ((ViewGroup)FindViewById<LinearLayout>(Resource.Id.ActivityExecuteTopLayout)).AddView(_ActivityExecuteOthersNotes._View, _ExecuteLP);
                }
            }

            _ActivityMyNotes = new UGen_EditText(this.ApplicationContext);
            _ActivityMyNotes.Init(FindViewById<LinearLayout>(Resource.Id.ActivityExecuteTopLayout), false);
            _ActivityMyNotes.SetTextBold(true, true);

            // Prefilled with the first entry of MyActivityNotes when that list exists and is not
            // empty. Otherwise the field starts empty and shows the hint.
            _ActivityMyNotes.Set("ADD NOTES:", "Write some notes", Storage.CurrentRunningActivityAdditionalInformation != null && Storage.CurrentRunningActivityAdditionalInformation.MyActivityNotes != null && Storage.CurrentRunningActivityAdditionalInformation.MyActivityNotes.Count > 0 ? Storage.CurrentRunningActivityAdditionalInformation.MyActivityNotes[0] : null);
            _ActivityMyNotes.SetSeparatorSize(1, (int)(3 * _WidthScreen / 8));
            _ActivityMyNotes.SetBodySingleLine(false);
            EditText _ActivityExecuteMyNotes_EditText = _ActivityMyNotes._View.FindViewById<EditText>(Resource.Id.MyActivityNotesLabelLinearLayout_EditText);
            // InputType Null stops in-place typing. A tap opens EditTextPage instead, and the
            // edited text comes back in OnActivityResult under EditTextPage_AddNotes.
            _ActivityExecuteMyNotes_EditText.InputType = InputTypes.Null;

            _ActivityExecuteMyNotes_EditText.Click += (o, e) =>
            {
                if (!_IsConnected)
                {
                    Alert();
                    return;
                }

                Intent _ExchandeData = new Intent(this, typeof(EditTextPage));
                _ExchandeData.PutStringArrayListExtra("EditTextPagePath", Intent.GetStringArrayListExtra("ActivityExecutePath").ToList());
                _ExchandeData.PutExtra("EditTextPage_Subject", "ActivityExecute");
                _ExchandeData.PutExtra("EditTextPage_TitleTitle", _ActivityMyNotes.GetTitle());
                _ExchandeData.PutExtra("EditTextPage_TitleBody", string.Empty);
                _ExchandeData.PutExtra("EditTextPage_BodyHint", _ActivityMyNotes.GetHint());
                _ExchandeData.PutExtra("EditTextPage_BodyBody", _ActivityMyNotes.GetBody());
                _ExchandeData.PutExtra("PreviousPage", "ActivityExecutePending");
                StartActivityForResult(_ExchandeData, 0);
                OverridePendingTransition(Resource.Animation.right_in, Resource.Animation.left_out);
            };

            ((ViewGroup)FindViewById<LinearLayout>(Resource.Id.ActivityExecuteTopLayout)).AddView(_ActivityMyNotes._View, _ExecuteLP);

            // The step section is built only when the running information carries step states. The
            // step definitions themselves come from
            // CurrentScheduledActivity.Activity.ActivitySteps.
            if (Storage.CurrentRunningActivityAdditionalInformation != null)
            {
                if (Storage.CurrentRunningActivityAdditionalInformation.ActivitySteps != null)
                {
                    if (Storage.CurrentRunningActivityAdditionalInformation.ActivitySteps.Count > 0)
                    {
                        UGen_TableTextView _ActivityExecuteSectionInfo = new UGen_TableTextView(this.ApplicationContext);
                        _ActivityExecuteSectionInfo.Init(FindViewById<LinearLayout>(Resource.Id.ActivityExecuteTopLayout), false);
                        _ActivityExecuteSectionInfo.SetTableSize(1, 1);
                        _ActivityExecuteSectionInfo.SetTextBold(0, 0, true, true);
                        _ActivityExecuteSectionInfo.SetElement(0, 0, "STEPS");
                        _ActivityExecuteSectionInfo.SetSeparatorSize(0, 0);

                        ((ViewGroup)FindViewById<LinearLayout>(Resource.Id.ActivityExecuteTopLayout)).AddView(_ActivityExecuteSectionInfo._View, _ExecuteLP);

                        LayoutInflater.Inflate(Resource.Layout.ActivityExecuteListButton_UGen_ListItemButton_Layout, FindViewById<LinearLayout>(Resource.Id.ActivityExecuteTopLayout), true);

                        steps = Storage.CurrentScheduledActivity.Activity.ActivitySteps;

                        if (steps != null)
                        {                           
                            PicStepIndex = new List<int>();
                            // Loads the scheduled instance's attachments into attachmentPresent as
                            // uploaded entries. The step id is kept when present, so the
                            // required-picture check and the step icons count these stored
                            // pictures.
                            var attachment = await UILockManager.Execute(RepoManager.ActivityAttachmentRepository.GetAttachmentListFromScheduledActivity(Storage.CurrentScheduledActivity.ScheduledActivityId));

                            if (attachment != null)
                            {
                                foreach (var item in attachment)
                                {
                                    if (item.ScheduledActivityStepId != null)
                                    {
                                        attachmentPresent.Add(new LocalAttachmentManager((ConstContent)item.Content.ContentId, item.FileName, item.ScheduledActivityStepId, null, item.AttachmentId, true));
                                    }
                                    else
                                    {
                                        attachmentPresent.Add(new LocalAttachmentManager((ConstContent)item.Content.ContentId, item.FileName, null, null, item.AttachmentId, true));
                                    }

                                    PicStepIndex.Add(item.AttachmentId);
                                }
                            }

                            #region Iterazione Steps
                            _StepsNotes = new List<EditText>();
                            _ListSteps = new List<UGen_ListItemButton>();
                            _StepsChecked = new List<bool?>();
                            // Each step's state is found by ActivityStepId, not by index, so the
                            // two lists may be in different orders. If a definition has no
                            // matching state, Find returns null and reading Note throws, so every
                            // step needs a state.
                            for (int i = 0; i < steps.Count; i++)
                            {                                
                                rides.protocol.StepState ThisStepValue = Storage.CurrentRunningActivityAdditionalInformation.ActivitySteps.Find(SS => SS.ActivityStepId == steps[i].ActivityStepId);

                                EditText _ActivityStepNotes = new EditText(this);
                                _ActivityStepNotes.Hint = "Write some notes";
                                _ActivityStepNotes.Text = ThisStepValue.Note;
                                _StepsNotes.Add(_ActivityStepNotes);

                                // A per-iteration copy for the handlers below. A C# for-loop
                                // variable is shared across iterations, so capturing i directly
                                // would give every handler the final value, steps.Count.
                                int position = i;
                                UGen_ListItemButton _ActivityStep = new UGen_ListItemButton(this);
                                _ActivityStep.Init(FindViewById<LinearLayout>(Resource.Id.ActivityExecuteTopLayout), false);
                                _ActivityStep.SetBody((i + 1) + ") " + steps[i].ShortDescr);
                                _ActivityStep.ShowCheckBox_RL(true);
                                _ActivityStep.ShowCheckBox_RR(true);
                                // Only one of the two boxes can be ticked at a time, which matches
                                // the three values stored in _StepsChecked.
                                _ActivityStep.MutualExclusionChecked = true;

                                bool? tempChecked;
                                // Turns the server state into the box display and the value in
                                // _StepsChecked. LeftCheck gives true with the left box ticked,
                                // RightCheck gives false with the right box ticked, and OffCheck
                                // or any other state gives null with both boxes cleared.
                                switch (ThisStepValue.State)
                                {
                                    case rides.protocol.StepState.CheckState.OffCheck:
                                        tempChecked = null;
                                        _ActivityStep.SetCheckBox_RL(false);
                                        _ActivityStep.SetCheckBox_RR(false);
                                        break;
                                    case rides.protocol.StepState.CheckState.RightCheck:
                                        tempChecked = false;
                                        _ActivityStep.SetCheckBox_RR(true);
                                        break;
                                    case rides.protocol.StepState.CheckState.LeftCheck:
                                        tempChecked = true;
                                        _ActivityStep.SetCheckBox_RL(true);
                                        break;
                                    default:
                                        tempChecked = null;
                                        _ActivityStep.SetCheckBox_RL(false);
                                        _ActivityStep.SetCheckBox_RR(false);
                                        break;
                                }

                                _StepsChecked.Add(tempChecked);

                                // A long press on the step text shows the step's long description
                                // in a dialog titled with the same numbered short description as
                                // the row.
                                _ActivityStep._View.FindViewById<TextView>(Resource.Id.ListItemButtonBody_TextView).LongClick += (s, arg) =>
                                {
                                    string _Title = (position + 1) + ") " + steps[position].ShortDescr;
                                    string _Body = steps[position].LongDescr;
                                    UAlertDialog _PopUp = new UAlertDialog(this, _Body, _Title, true); ;
                                };

                                _ActivityStep._View.FindViewById<CheckBox>(Resource.Id.ListItemButtonCheckBoxLeft).CheckedChange += (s, arg)=>
                                {
                                    // The new Checked value has already been applied, so the
                                    // previous value is taken as its negation and put back while
                                    // offline.
                                    Boolean previousState = !(_ActivityStep._View.FindViewById<CheckBox>(Resource.Id.ListItemButtonCheckBoxLeft).Checked);
                                    if (!_IsConnected)
                                    {
                                        _ActivityStep._View.FindViewById<CheckBox>(Resource.Id.ListItemButtonCheckBoxLeft).Checked = previousState;
                                        Alert();
                                        return;
                                    }
                                };

                                // Server work runs on Click, which comes after the box has
                                // changed. CheckStepStatus therefore reads the new box values.
                                _ActivityStep._View.FindViewById<CheckBox>(Resource.Id.ListItemButtonCheckBoxLeft).Click += async(s, arg) =>
                                {
                                    if (!_IsConnected)
                                    {
                                        Alert();
                                        return;
                                    }

                                    await UILockManager.Execute(CheckStepStatus(_ActivityStep, position));
                                };

                                _ActivityStep._View.FindViewById<CheckBox>(Resource.Id.ListItemButtonCheckBoxRight).CheckedChange += (s1, arg1) =>
                                {
                                    Boolean previousState = !(_ActivityStep._View.FindViewById<CheckBox>(Resource.Id.ListItemButtonCheckBoxRight).Checked);
                                    if (!_IsConnected)
                                    {
                                        _ActivityStep._View.FindViewById<CheckBox>(Resource.Id.ListItemButtonCheckBoxRight).Checked = previousState;
                                        Alert();
                                        return;
                                    }
                                };

                                _ActivityStep._View.FindViewById<CheckBox>(Resource.Id.ListItemButtonCheckBoxRight).Click += async(s1, arg1) =>
                                {
                                    if (!_IsConnected)
                                    {
                                        Alert();
                                        return;
                                    }

                                    await UILockManager.Execute(CheckStepStatus(_ActivityStep, position));
                                }; 
                                

                                _ActivityStep.ShowBorder(false);
                                _ActivityStep.SetSeparatorSize(1, (int)(3 * _WidthScreen / 8));

                                View StepImage = _ActivityStep._View.FindViewById<ImageView>(Resource.Id.ListItemImageArrow);
                                StepImage.Click += (s, arg) =>
                                {
                                    if (!_IsConnected)
                                    {
                                        Alert();
                                        return;
                                    }
                                    // A tap on the arrow image opens EditTextPage for this step's
                                    // note and passes the step position. OnActivityResult reads
                                    // the result back under the ActivityExecute_StepsBody and
                                    // ActivityExecute_SubjectPosition keys.
                                    Intent _ExchandeData = new Intent(this, typeof(EditTextPage));
                                    _ExchandeData.PutStringArrayListExtra("EditTextPagePath", Intent.GetStringArrayListExtra("ActivityExecutePath").ToList());
                                    _ExchandeData.PutExtra("EditTextPage_Subject", "ActivityExecute_ActivityStep");
                                    _ExchandeData.PutExtra("EditTextPageSaveButton", true);
                                    _ExchandeData.PutExtra("EditTextPage_SubjectPosition", position);
                                    _ExchandeData.PutExtra("EditTextPage_TitleTitle", "STEP");
                                    _ExchandeData.PutExtra("EditTextPage_TitleBody", _ActivityStep.GetBody());
                                    _ExchandeData.PutExtra("EditTextPage_BodyHint", _StepsNotes[position].Hint);
                                    _ExchandeData.PutExtra("EditTextPage_BodyBody", _StepsNotes[position].Text);
                                    _ExchandeData.PutExtra("PreviousPage", "ActivityExecutePending");
                                    StartActivityForResult(_ExchandeData, 0);
                                    OverridePendingTransition(Resource.Animation.right_in, Resource.Animation.left_out);
                                };
                                //Step Picture
                                StepImage.LongClick += (s, arg) =>
                                {
                                    // A long press on the arrow image starts the camera for a step
                                    // picture.
                                    if (!_IsConnected)
                                    {
                                        Alert();
                                        return;
                                    }

                                    DateTime time = DateTime.Now;
                                    // The timestamp is month-day-year-hour-minute-second with no
                                    // zero padding, which makes file names unique to the second.
                                    // The step number in the name is position + 1, so the first
                                    // step's files are named Step_1_....jpg.
                                    string dateTime = time.Month + "-" + time.Day + "-" + time.Year + "-" + time.Hour + "-" + time.Minute + "-" + time.Second;
                                    Intent intent = new Intent(Android.Provider.MediaStore.ActionImageCapture);

                                    // The capture context is stored in fields before the camera
                                    // starts, because only the request code comes back in
                                    // OnActivityResult. The camera writes to _File through the
                                    // content URI passed as ExtraOutput.
                                    _File = new Java.IO.File(RRConstants.ServiceFileRootFolderPath, String.Format("Step_{0}_{1}.jpg", position + 1, dateTime));
                                    ActivityStepId = ThisStepValue.ActivityStepId;
                                    ActivityStepOrder = position;
                                    PicStepAdding = new LocalAttachmentManager(ConstContent.Image, _File.AbsolutePath, ThisStepValue.ActivityStepId,position);
                                    intent.PutExtra(Android.Provider.MediaStore.ExtraOutput, Briteria.UserInterface.Utils.FileManager.GetUriForFile(this, _File));
                                    StartActivityForResult(intent, PICTURE_FROM_STEP);
                                };

                                ((ViewGroup)FindViewById<LinearLayout>(Resource.Id.ActivityExecuteTopLayout)).AddView(_ActivityStep._View, _ExecuteLP);

                                _ListSteps.Add(_ActivityStep);

                                // Sets the starting icon. The note is read by index from the
                                // running information, and a picture counts as present when an
                                // attachment already has this step's id.
                                SetStepPicNoteIcon(i, !String.IsNullOrEmpty(Storage.CurrentRunningActivityAdditionalInformation.ActivitySteps[i].Note), attachmentPresent.Any(t => t.stepId == steps[i].ActivityStepId), steps[i].PictureRequired);
                            }
                            #endregion
                        }
                    }
                }
            }

            UGen_SelectTime _ActivityTotalTime = new UGen_SelectTime(this);
            _ActivityTotalTime.Init(FindViewById<LinearLayout>(Resource.Id.ActivityExecuteTopLayout), true);
            _ActivityTotalTime.SetTextBold(true, true);
            _ActivityTotalTime.SetText("Time spent on activity: ");
            // _StartDateTime starts as the stored time. IsThereAnyModificationNotSaved compares
            // the two later to decide whether the time has changed.
            _StartDateTime = Storage.CurrentRunningActivityAdditionalInformation.TimeSpent;
            _ActivityTotalTime.SetTime(_StartDateTime);

            // Pending videos, audios and files start empty. They are filled only by results from
            // the attachments page and emptied after each upload.
            _AttachmentVideos = new List<string>();
            _AttachmentAudios = new List<string>();
            _AttachmentFiles = new List<string>();

            _ActivityAddAttachments = new UGen_TableButtons(this.ApplicationContext);
            _ActivityAddAttachments.Init(FindViewById<LinearLayout>(Resource.Id.ActivityExecuteTopLayout),false);
            _ActivityAddAttachments.SetTableSize(1, 4);

            _ActivityAddAttachments.SetTitle("ADD ATTACHMENTS:");
            _ActivityAddAttachments.SetTitleBold(true);

            // The images page gets a maximum of 5 and the images still waiting to be uploaded from
            // attachmentPresent, that is, entries neither uploaded nor deleted. For example, with
            // one stored image and two new captures, UnsavedAttachments holds the two capture
            // paths.
            _ImagesNumber = Intent.GetIntExtra("AttachmentsImagesNumber", 0);
            var _ImagesImageView = new ImageView(this);
            _ActivityAddAttachments.SetElement(0, 0, Resource.Drawable.Activity_image, "Images");
            _ImagesImageView.Click += (o, e) =>
            {
                if (!_IsConnected)
                {
                    Alert();
                    return;
                }
                Intent exchangeData = new Intent(this, typeof(ActivityAttachments));
                exchangeData.PutStringArrayListExtra("ActivityAttachmentsPath", Intent.GetStringArrayListExtra("ActivityExecutePath").ToList());
                exchangeData.PutExtra("PreviousPage", "ActivityExecute");
                exchangeData.PutExtra("AttachmentsType", (int)ConstContent.Image);
                exchangeData.PutExtra("AttachmentsNumber", _ImagesNumber);
                exchangeData.PutExtra("AttachmentsMaxNumber", 5);
                exchangeData.PutExtra("IsAttachmentFromScheduledActivity", true);
                exchangeData.PutExtra("CanAddAttachment", true);
                List<LocalAttachmentManager> tem = attachmentPresent.Where(t => t.type == ConstContent.Image && !t.uploaded && !t.deleted).ToList();
                IList<string> temp = new List<string>();
                tem.Select(t => t.path).ToList().ForEach(t => temp.Add(t));
                exchangeData.PutStringArrayListExtra("UnsavedAttachments", temp);
                StartActivityForResult(exchangeData, 0);
                OverridePendingTransition(Resource.Animation.right_in, Resource.Animation.left_out);
            };

            // A count of zero shows "+" in the plus style, and any other count shows the number in
            // the number style. The video, audio and file counters follow the same rule.
            if (_ImagesNumber == 0)
            {
                _ActivityAddAttachments.SetImageNumber(0, 0, "+", _ImagesImageView, Resource.Style.TextViewStyleAttachmentButtonPlus);
            }                
            else
            {
                _ActivityAddAttachments.SetImageNumber(0, 0, _ImagesNumber.ToString(), _ImagesImageView, Resource.Style.TextViewStyleAttachmentButtonNumber);
            }

            _VideosNumber = Intent.GetIntExtra("AttachmentsVideosNumber", 0);
            var _VideosImageView = new ImageView(this);
            _ActivityAddAttachments.SetElement(0, 1, Resource.Drawable.Activity_video, "Videos");
            // Videos pass their pending list as is, so the attachments page receives only paths
            // added on this screen and not yet uploaded.
            _VideosImageView.Click += (o, e) =>
            {
                if (!_IsConnected)
                {
                    Alert();
                    return;
                }
                Intent exchangeData = new Intent(this, typeof(ActivityAttachments));
                exchangeData.PutStringArrayListExtra("ActivityAttachmentsPath", Intent.GetStringArrayListExtra("ActivityExecutePath").ToList());
                exchangeData.PutExtra("PreviousPage", "ActivityExecute");
                exchangeData.PutExtra("AttachmentsType", (int)ConstContent.Video);
                exchangeData.PutExtra("AttachmentsNumber", _VideosNumber);
                exchangeData.PutExtra("AttachmentsMaxNumber", 5);
                exchangeData.PutExtra("IsAttachmentFromScheduledActivity", true);
                exchangeData.PutExtra("CanAddAttachment", true);
                exchangeData.PutStringArrayListExtra("UnsavedAttachments", _AttachmentVideos);
                StartActivityForResult(exchangeData, 0);
                OverridePendingTransition(Resource.Animation.right_in, Resource.Animation.left_out);
            };
            if (_VideosNumber == 0)
            {
                _ActivityAddAttachments.SetImageNumber(0, 1, "+", _VideosImageView, Resource.Style.TextViewStyleAttachmentButtonPlus);
            }
            else
            {
                _ActivityAddAttachments.SetImageNumber(0, 1, _VideosNumber.ToString(), _VideosImageView, Resource.Style.TextViewStyleAttachmentButtonNumber);
            }

            _AudiosNumber = Intent.GetIntExtra("AttachmentsAudiosNumber", 0);
            var _AudiosImageView = new ImageView(this);
            _ActivityAddAttachments.SetElement(0, 2, Resource.Drawable.Activity_audio, "Audios");
            // Unlike images and videos, audios and files pass no AttachmentsMaxNumber extra.
            _AudiosImageView.Click += (o, e) =>
            {
                if (!_IsConnected)
                {
                    Alert();
                    return;
                }
                Intent exchangeData = new Intent(this, typeof(ActivityAttachments));
                exchangeData.PutStringArrayListExtra("ActivityAttachmentsPath", Intent.GetStringArrayListExtra("ActivityExecutePath").ToList());
                exchangeData.PutExtra("PreviousPage", "ActivityExecute");
                exchangeData.PutExtra("AttachmentsType", (int)ConstContent.Audio);
                exchangeData.PutExtra("AttachmentsNumber", _AudiosNumber);
                exchangeData.PutExtra("IsAttachmentFromScheduledActivity", true);
                exchangeData.PutExtra("CanAddAttachment", true);
                exchangeData.PutStringArrayListExtra("UnsavedAttachments", _AttachmentAudios);
                StartActivityForResult(exchangeData, 0);
                OverridePendingTransition(Resource.Animation.right_in, Resource.Animation.left_out);
            };
            if (_AudiosNumber == 0)
            {
                _ActivityAddAttachments.SetImageNumber(0, 2, "+", _AudiosImageView, Resource.Style.TextViewStyleAttachmentButtonPlus);
            }
            else
            {
                _ActivityAddAttachments.SetImageNumber(0, 2, _AudiosNumber.ToString(), _AudiosImageView, Resource.Style.TextViewStyleAttachmentButtonNumber);
            }

            _FilesNumber = Intent.GetIntExtra("AttachmentsFilesNumber", 0);
            ImageView _FilesImageView = new ImageView(this);
            _ActivityAddAttachments.SetElement(0, 3, Resource.Drawable.Activity_files, "Files");
            _FilesImageView.Click += (o, e) =>
            {
                if (!_IsConnected)
                {
                    Alert();
                    return;
                }
                Intent exchangeData = new Intent(this, typeof(ActivityAttachments));
                exchangeData.PutStringArrayListExtra("ActivityAttachmentsPath", Intent.GetStringArrayListExtra("ActivityExecutePath").ToList());
                exchangeData.PutExtra("PreviousPage", "ActivityExecute");
                exchangeData.PutExtra("AttachmentsType", (int)ConstContent.File);
                exchangeData.PutExtra("AttachmentsNumber", _FilesNumber);
                exchangeData.PutExtra("IsAttachmentFromScheduledActivity", true);
                exchangeData.PutExtra("CanAddAttachment", true);
                exchangeData.PutStringArrayListExtra("UnsavedAttachments", _AttachmentFiles);
                StartActivityForResult(exchangeData, 0);
                OverridePendingTransition(Resource.Animation.right_in, Resource.Animation.left_out);
            };
            if (_FilesNumber == 0)
            {
                _ActivityAddAttachments.SetImageNumber(0, 3, "+", _FilesImageView, Resource.Style.TextViewStyleAttachmentButtonPlus);
            }
            else
            {
                _ActivityAddAttachments.SetImageNumber(0, 3, _FilesNumber.ToString(), _FilesImageView, Resource.Style.TextViewStyleAttachmentButtonNumber);
            }
            _ActivityAddAttachments.SetSeparatorSize(2, 0);

            ((ViewGroup)FindViewById<LinearLayout>(Resource.Id.ActivityExecuteTopLayout)).AddView(_ActivityAddAttachments._View, _ExecuteLP);

            UGen_GroupButtons _ActivityButtons = new UGen_GroupButtons(this.ApplicationContext);
            _ActivityButtons.Init(FindViewById<LinearLayout>(Resource.Id.ActivityExecuteTopLayout), true);
            // The group has three columns, of which Finish and Pause fill two.
            _ActivityButtons.SetNumberCols(3);

            Button _ActivityFinish = new Button(this);
            _ActivityFinish.Text = "FINISH";

            // Finish is allowed only when every shown step has a check state and every
            // picture-required step has a picture that is not deleted. When allowed, it saves
            // pending changes, sets the server status to Completed (also passing the previous
            // state), updates the local state, flags the list as changed, and leaves through the
            // public OnBack.
            _ActivityFinish.Click += async (o, e) =>
            {
                if (!_IsConnected)
                {
                    Alert();
                    return;
                }

                // stepid is the Index of the first picture-required step with no picture. It is
                // used in the "Step n requires a picture" message, which is shown in place of the
                // message about missing step states.
                int? stepid = CheckAllMandatoryPictureDone();

                if (CheckAllStepsIsPopulated() && stepid == null)
                {
                    // RRConstants.ConfirmOperation decides whether a YES/NO dialog comes before
                    // completion. NO has no handler, so declining changes nothing.
                    if (RRConstants.ConfirmOperation)
                    {
                        Button onButton = new Button(this.ApplicationContext);
                        onButton.Text = "YES";
                        onButton.Click += async (s, arg) =>
                        {
                            await UILockManager.Execute(SaveActivityExecuteChanges(false));
                            await UILockManager.Execute(RepoManager.ScheduledActivityRepository.SetSchedActivityStatus(rides.protocol.ActivityState.Completed, Storage.CurrentScheduledActivity.State, Storage.CurrentScheduledActivity.ScheduledActivityId));
                            Storage.CurrentScheduledActivity.State = rides.protocol.ActivityState.Completed;
                            Storage.ActivitiesPendingChangeScheduledActivityList = true;
                            OnBack();
                        };

                        Button offButton = new Button(this.ApplicationContext);
                        offButton.Text = "NO";

                        UAlertDialog previousExecutedWasNotSyncedDialog = new UAlertDialog(this, "Do you want FINISH the activity?", onButton, offButton, false);
                    }
                    else
                    {
                        await UILockManager.Execute(SaveActivityExecuteChanges(false));
                        await UILockManager.Execute(RepoManager.ScheduledActivityRepository.SetSchedActivityStatus(rides.protocol.ActivityState.Completed, Storage.CurrentScheduledActivity.State, Storage.CurrentScheduledActivity.ScheduledActivityId));
                        Storage.CurrentScheduledActivity.State = rides.protocol.ActivityState.Completed;
                        Storage.ActivitiesPendingChangeScheduledActivityList = true;
                        OnBack();
                    }
                }
                else
                {
                    Button okButton = new Button(this.ApplicationContext);
                    okButton.Text = "OK";

                    if (stepid != null)
                        new UAlertDialog(this, Resource.Drawable.Icon_Blank, "Activity cannot be finished.", "Step " +stepid + " requires a picture", okButton, false);
                    else
                        new UAlertDialog(this, Resource.Drawable.Icon_Blank, "Activity cannot be finished.", "All fields MUST be valorized!", okButton, false);
                }
            };

            _ActivityButtons.Set(_ActivityFinish);

            Button _ActivityPause = new Button(this);
            _ActivityPause.Text = "PAUSE";

            // Pause saves pending changes, sets the status to Paused, and writes Paused into this
            // page's list entry. A later swipe back to this entry then sees it as not running. It
            // finishes with neighbour-style extras, including attachment counts and a TopToBottom
            // slide.
            _ActivityPause.Click += async (o, e) =>
            {
                if (!_IsConnected)
                {
                    Alert();
                    return;
                }
                if (RRConstants.ConfirmOperation)
                {
                    Button onButton = new Button(this.ApplicationContext);
                    onButton.Text = "YES";
                    onButton.Click += async (s, arg) =>
                    {
                        await UILockManager.Execute(SaveActivityExecuteChanges(false));
                        await UILockManager.Execute(RepoManager.ScheduledActivityRepository.SetSchedActivityStatus(rides.protocol.ActivityState.Paused, Storage.CurrentScheduledActivity.State, Storage.CurrentScheduledActivity.ScheduledActivityId));
                        Storage.CurrentScheduledActivity.State = rides.protocol.ActivityState.Paused;
                        if (Storage.ScheduledActivityList != null && _ScheduledActivityListPosition < Storage.ScheduledActivityList.Count)
                        {
                            // KeyValuePair cannot be changed, so the list entry is replaced with
                            // the same key and the new state. The bounds check keeps a stale
                            // position from writing past the end of the list.
                            Storage.ScheduledActivityList[_ScheduledActivityListPosition] = new KeyValuePair<int, int>(
                                Storage.ScheduledActivityList[_ScheduledActivityListPosition].Key, (int)rides.protocol.ActivityState.Paused);
                        }

                        // This intent is not started here. It only carries the result extras read
                        // by the page that started this one.
                        Intent changePage = new Intent(this, typeof(ActivityDetails));
                        changePage.PutExtra("TranslationForNextPage", "TopToBottom");
                        changePage.PutExtra("Translation", "TopToBottom");
                        changePage.PutExtra("ScheduledActivityListPosition", _ScheduledActivityListPosition);

                        Storage.ActivitiesPendingChangeScheduledActivityList = true;


                        List<rides.protocol.Attachment> ActivityAttachmentList = new List<rides.protocol.Attachment>();

                        ActivityAttachmentList = await UILockManager.Execute(RepoManager.ActivityAttachmentRepository.GetAttachmentListFromActivity(Storage.CurrentScheduledActivity.Activity.ActivityId));

                        if (ActivityAttachmentList != null)
                        {
                            changePage.PutExtra("AttachmentsManualsNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 1));
                            changePage.PutExtra("AttachmentsDrawingsNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 2));
                            changePage.PutExtra("AttachmentsDocumentsNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 3));
                            changePage.PutExtra("AttachmentsImagesNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 4));
                            changePage.PutExtra("AttachmentsVideosNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 5));
                            changePage.PutExtra("AttachmentsFilesNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 6));
                            changePage.PutExtra("AttachmentsAudiosNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 7));
                        }

                        SetResult(Result.Canceled, changePage);
                        Finish();
                    };

                    Button offButton = new Button(this.ApplicationContext);
                    offButton.Text = "NO";

                    UAlertDialog previousExecutedWasNotSyncedDialog = new UAlertDialog(this, "Do you want PAUSE the activity?", onButton, offButton, false);
                }
                else
                {
                    await SaveActivityExecuteChanges(false);
                    await UILockManager.Execute(RepoManager.ScheduledActivityRepository.SetSchedActivityStatus(rides.protocol.ActivityState.Paused, Storage.CurrentScheduledActivity.State, Storage.CurrentScheduledActivity.ScheduledActivityId));
                    Storage.CurrentScheduledActivity.State = rides.protocol.ActivityState.Paused;
                    if (Storage.ScheduledActivityList != null && _ScheduledActivityListPosition < Storage.ScheduledActivityList.Count)
                    {
                        Storage.ScheduledActivityList[_ScheduledActivityListPosition] = new KeyValuePair<int, int>(
                                Storage.ScheduledActivityList[_ScheduledActivityListPosition].Key, (int)rides.protocol.ActivityState.Paused);
                    }

                    Intent changePage = new Intent(this, typeof(ActivityDetails));
                    changePage.PutExtra("TranslationForNextPage", "TopToBottom");
                    changePage.PutExtra("ScheduledActivityListPosition", _ScheduledActivityListPosition);

                    Storage.ActivitiesPendingChangeScheduledActivityList = true;


                    List<rides.protocol.Attachment> ActivityAttachmentList = new List<rides.protocol.Attachment>();

                    ActivityAttachmentList = await UILockManager.Execute(RepoManager.ActivityAttachmentRepository.GetAttachmentListFromActivity(Storage.CurrentScheduledActivity.Activity.ActivityId));

                    if (ActivityAttachmentList != null)
                    {
                        changePage.PutExtra("AttachmentsManualsNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 1));
                        changePage.PutExtra("AttachmentsDrawingsNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 2));
                        changePage.PutExtra("AttachmentsDocumentsNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 3));
                        changePage.PutExtra("AttachmentsImagesNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 4));
                        changePage.PutExtra("AttachmentsVideosNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 5));
                        changePage.PutExtra("AttachmentsFilesNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 6));
                        changePage.PutExtra("AttachmentsAudiosNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 7));
                    }

                    SetResult(Result.Canceled, changePage);
                    Finish();
                }
            };

            _ActivityButtons.Set(_ActivityPause);
        }

        /// <summary>
        /// Reloads the running information first so that CheckedBy reflects other users' latest
        /// changes. If no one else has set the step, it records participation once, derives the
        /// value from the two boxes, uploads it with the current GPS position, and on success
        /// updates the local step state. If someone else has set it, clearing is refused, and any
        /// other change waits for a YES in a dialog that names those users. It returns true on
        /// every path.
        /// </summary>
        private async Task<bool> CheckStepStatus(UGen_ListItemButton _ActivityStep, int position)
        {
            Storage.CurrentRunningActivityAdditionalInformation = await UILockManager.Execute(RepoManager.ScheduledActivityRepository.GetRunningActivityAdditionalInformation(Storage.CurrentScheduledActivity.ActivityPartecipation));
            rides.protocol.StepState SSL = Storage.CurrentRunningActivityAdditionalInformation.ActivitySteps.Find(SS => SS.ActivityStepId == Storage.CurrentScheduledActivity.Activity.ActivitySteps[position].ActivityStepId);
            int UserId = RRConfig.SessionToken.User.UserId;

            if (SSL.CheckedBy != null)
            {
                // Another user counts as having set the step when the list has more than one id,
                // or exactly one id that is not the current user. For example, [me] means no
                // conflict, while [other] and [me, other] both mean a conflict.
                if (SSL.CheckedBy.Count > 1 || (SSL.CheckedBy.Count == 1 && SSL.CheckedBy[0] != UserId))
                {
                    if (!(_ActivityStep._View.FindViewById<CheckBox>(Resource.Id.ListItemButtonCheckBoxLeft).Checked
                       || _ActivityStep._View.FindViewById<CheckBox>(Resource.Id.ListItemButtonCheckBoxRight).Checked))
                    {
                        Toast.MakeText(this, "Step cannot be set to null!", ToastLength.Short).Show();

                        // Puts the boxes back from the last value stored in _StepsChecked. A
                        // stored null leaves both boxes cleared.
                        if (_StepsChecked[position].HasValue && _StepsChecked[position].Value == true)
                        {
                            _ActivityStep._View.FindViewById<CheckBox>(Resource.Id.ListItemButtonCheckBoxLeft).Checked = true;
                            _ActivityStep._View.FindViewById<CheckBox>(Resource.Id.ListItemButtonCheckBoxRight).Checked = false;
                        }
                        else if (_StepsChecked[position].HasValue && _StepsChecked[position].Value == false)
                        {
                            _ActivityStep._View.FindViewById<CheckBox>(Resource.Id.ListItemButtonCheckBoxLeft).Checked = false;
                            _ActivityStep._View.FindViewById<CheckBox>(Resource.Id.ListItemButtonCheckBoxRight).Checked = true;
                        }
                        return true;
                    }

                    Button onButton = new Button(this.ApplicationContext);
                    onButton.Text = "YES";
                    onButton.Click += async (si, argi) =>
                    {
                        if (Participated == false)
                        {
                            // The participation call is started without being awaited.
                            // Participated is set at once, so repeated clicks do not start it
                            // again.
                            UILockManager.Execute(RepoManager.ScheduledActivityRepository.SetSchedActivityPartecipation(
                                Storage.CurrentScheduledActivity.ScheduledActivityId));
                            Participated = true;
                        }

                        if (_ActivityStep._View.FindViewById<CheckBox>(Resource.Id.ListItemButtonCheckBoxLeft).Checked)
                        {
                            _StepsChecked[position] = true;
                        }
                        else if (_ActivityStep._View.FindViewById<CheckBox>(Resource.Id.ListItemButtonCheckBoxRight).Checked)
                        {
                            _StepsChecked[position] = false;
                        }
                        else
                        {
                            Toast.MakeText(this, "Step cannot be set to null!", ToastLength.Short).Show();
                            return;
                        }

                        // Only runs after YES. It sends the value just read from the boxes
                        // together with the note currently held for that position and the GPS
                        // position.
                        bool UploadActivityExecute_SingleStepStateRes = await UILockManager.Execute(RepoManager.ScheduledActivityRepository.UploadActivityExecute_SingleStepState(
                            Storage.CurrentScheduledActivity.ScheduledActivityId,
                            _StepsChecked[position],
                            Storage.CurrentScheduledActivity.Activity.ActivitySteps[position].ActivityStepId,
                            Storage.CurrentRunningActivityAdditionalInformation.ActivitySteps[position].Note,
                            GPSLocationManager.GPSLatitude(),
                            GPSLocationManager.GPSLongitude()
                            ));

                        if (UploadActivityExecute_SingleStepStateRes)
                        {
                            // Removing and then adding the state object puts it at the end of the
                            // shared list with its new check state. The next CheckStepStatus call
                            // reloads the whole list from the server.
                            Storage.CurrentRunningActivityAdditionalInformation.ActivitySteps.Remove(SSL);

                            if (_StepsChecked[position].HasValue && _StepsChecked[position].Value == true)
                            {
                                SSL.State = rides.protocol.StepState.CheckState.LeftCheck;

                            }
                            else if (_StepsChecked[position].HasValue && _StepsChecked[position].Value == false)
                            {
                                SSL.State = rides.protocol.StepState.CheckState.RightCheck;
                            }
                            else
                            {
                                SSL.State = rides.protocol.StepState.CheckState.OffCheck;
                            }


                            Storage.CurrentRunningActivityAdditionalInformation.ActivitySteps.Add(SSL);
                        }
                        else
                        {
                            Toast.MakeText(this, "Error! Please retry", ToastLength.Short).Show();
                        }

                    };

                    Button noButton = new Button(this.ApplicationContext);
                    noButton.Text = "NO";
                    noButton.Click += async (si, argi) =>
                    {
                        // Declining puts the boxes back to the state loaded from the server at the
                        // start of this call. An OffCheck state leaves the boxes as the user left
                        // them.
                        if (SSL.State == rides.protocol.StepState.CheckState.LeftCheck)
                        {
                            _ActivityStep._View.FindViewById<CheckBox>(Resource.Id.ListItemButtonCheckBoxLeft).Checked = true;
                            _ActivityStep._View.FindViewById<CheckBox>(Resource.Id.ListItemButtonCheckBoxRight).Checked = false;
                        }
                        else if (SSL.State == rides.protocol.StepState.CheckState.RightCheck)
                        {
                            _ActivityStep._View.FindViewById<CheckBox>(Resource.Id.ListItemButtonCheckBoxLeft).Checked = false;
                            _ActivityStep._View.FindViewById<CheckBox>(Resource.Id.ListItemButtonCheckBoxRight).Checked = true;
                        }
                    };

                    // When the user-name lookup returns null, the dialog names "NoName".
                    List<string> UsersNames = await UILockManager.Execute(RepoManager.UserRepository.GetUserNames(SSL.CheckedBy)) ?? new List<string> { "NoName" };

                    UAlertDialog previousExecutedWasNotSyncedDialog = new UAlertDialog(this, "Step valorised by another user!",
                        "The step you are attempt to set has already been valorised by the following user/s " + String.Join(",", UsersNames.ToArray()), onButton, noButton, false);

                    return true;
                }
            }

            // This is the path with no conflict. Clearing both boxes is allowed here and stores
            // null, which OffCheck then mirrors.
            if (Participated == false)
            {
                UILockManager.Execute(RepoManager.ScheduledActivityRepository.SetSchedActivityPartecipation(
                    Storage.CurrentScheduledActivity.ScheduledActivityId));
                Participated = true;
            }

            if (_ActivityStep._View.FindViewById<CheckBox>(Resource.Id.ListItemButtonCheckBoxLeft).Checked)
            {
                _StepsChecked[position] = true;
            }
            else if (_ActivityStep._View.FindViewById<CheckBox>(Resource.Id.ListItemButtonCheckBoxRight).Checked)
            {
                _StepsChecked[position] = false;
            }
            else
            {
                _StepsChecked[position] = null;
            }

            bool UploadSingleStepStateRes = await UILockManager.Execute(RepoManager.ScheduledActivityRepository.UploadActivityExecute_SingleStepState(
                Storage.CurrentScheduledActivity.ScheduledActivityId,
                _StepsChecked[position],
                Storage.CurrentScheduledActivity.Activity.ActivitySteps[position].ActivityStepId,
                Storage.CurrentRunningActivityAdditionalInformation.ActivitySteps[position].Note,
                GPSLocationManager.GPSLatitude(),
                GPSLocationManager.GPSLongitude()));

            // On a failed upload, _StepsChecked already holds the new value while the stored step
            // state keeps the old one, and the toast asks the user to try again.
            if (!UploadSingleStepStateRes)
            {
                Toast.MakeText(this, "Error! Please retry", ToastLength.Short).Show();
                return true;
            }

            Storage.CurrentRunningActivityAdditionalInformation.ActivitySteps.Remove(SSL);

            if (_StepsChecked[position].HasValue && _StepsChecked[position].Value == true)
            {
                SSL.State = rides.protocol.StepState.CheckState.LeftCheck;
            }
            else if (_StepsChecked[position].HasValue && _StepsChecked[position].Value == false)
            {
                SSL.State = rides.protocol.StepState.CheckState.RightCheck;
            }
            else
            {
                SSL.State = rides.protocol.StepState.CheckState.OffCheck;
            }

            Storage.CurrentRunningActivityAdditionalInformation.ActivitySteps.Add(SSL);

            return true;
        }

        /// <summary>
        /// Returns true when no step list was built (null) or when every entry is true or false. An
        /// empty list also returns true, because All over no elements is true.
        /// </summary>
        private bool CheckAllStepsIsPopulated()
        {
            if (_StepsChecked == null || _StepsChecked.All(step => step.HasValue))
            {
                return true;
            };
            return false;
        }

        /// <summary>
        /// Checks picture-required steps in list order and returns the Index property of the first
        /// one that has no non-deleted attachment with its step id. For example, if the step with
        /// Index 3 requires a picture and has none, the result is 3. With no steps, or when all
        /// required pictures exist, the result is null.
        /// </summary>
        private int? CheckAllMandatoryPictureDone()
        {
            foreach (var item in (steps ?? new List<rides.protocol.ActivityStep>()).Where(t => t.PictureRequired))
            {
                if (attachmentPresent.Where(t => t.stepId != null && !t.deleted).Count(t => t.stepId == item.ActivityStepId) == 0)
                    return item.Index;
            }

            return null;
        }

        /// <summary>
        /// Only the time and attachment flags can be raised here, and they are never lowered. The
        /// steps flag is reset to false, and the notes flag is left as the caller set it. Time
        /// counts as changed when hour or minute differs from Storage. For example, stored 1:30 and
        /// selected 1:45 give true, while 1:30 and 1:30 leave the flag unchanged.
        /// </summary>
        private void IsThereAnyModificationNotSaved(ref bool ActivityExecuteMyNotesModified, ref bool ActivityExecuteStepsModified,
            ref bool ActivityExecuteTimeSpentModified,
            ref bool ActivityExecuteAttachmentImagesModified, ref bool ActivityExecuteAttachmentVideosModified,
            ref bool ActivityExecuteAttachmentAudiosModified, ref bool ActivityExecuteAttachmentFilesModified)
        {
            ActivityExecuteStepsModified = false;

            if (Storage.CurrentRunningActivityAdditionalInformation != null)
                if (Storage.CurrentRunningActivityAdditionalInformation.TimeSpent.Hour != _StartDateTime.Hour || Storage.CurrentRunningActivityAdditionalInformation.TimeSpent.Minute != _StartDateTime.Minute)
                    ActivityExecuteTimeSpentModified = true;

            if (attachmentPresent.Where(t => t.type == ConstContent.Image && !t.uploaded && !t.deleted).ToList().Count != 0)
                ActivityExecuteAttachmentImagesModified = true;

            if (_AttachmentVideos.Count != 0)
                ActivityExecuteAttachmentVideosModified = true;

            if (_AttachmentAudios.Count != 0)
                ActivityExecuteAttachmentAudiosModified = true;

            if (_AttachmentFiles.Count != 0)
                ActivityExecuteAttachmentFilesModified = true;
        }

        /// <summary>
        /// Used by Finish and Pause. If any flag is raised, it records participation, starts an
        /// upload for each pending attachment, flags pending images as uploaded and empties the
        /// other pending lists. Notes and time are not sent here, because UpdateDateTimeDisplay and
        /// OnActivityResult already save them when they change. The running information is reloaded
        /// only when asked and only if notes, steps or time changed.
        /// </summary>
        private async Task<bool> SaveActivityExecuteChanges(bool ReloadCurrentRunningActivityAdditionalInformation)
        {
            bool ActivityExecuteMyNotesModified = false;
            bool ActivityExecuteStepsModified = false;
            bool ActivityExecuteTimeSpentModified = false;
            bool ActivityExecuteAttachmentImagesModified = false;
            bool ActivityExecuteAttachmentVideosModified = false;
            bool ActivityExecuteAttachmentAudiosModified = false;
            bool ActivityExecuteAttachmentFilesModified = false;

            IsThereAnyModificationNotSaved(ref ActivityExecuteMyNotesModified, ref ActivityExecuteStepsModified, ref ActivityExecuteTimeSpentModified,
                ref ActivityExecuteAttachmentImagesModified, ref ActivityExecuteAttachmentVideosModified,
                ref ActivityExecuteAttachmentAudiosModified, ref ActivityExecuteAttachmentFilesModified);

            if (ActivityExecuteMyNotesModified || ActivityExecuteStepsModified || ActivityExecuteTimeSpentModified ||
                ActivityExecuteAttachmentImagesModified || ActivityExecuteAttachmentVideosModified ||
                ActivityExecuteAttachmentAudiosModified || ActivityExecuteAttachmentFilesModified)
            {
                await UILockManager.Execute(RepoManager.ScheduledActivityRepository.SetSchedActivityPartecipation(
                    Storage.CurrentScheduledActivity.ScheduledActivityId));
            }

            if (ActivityExecuteAttachmentImagesModified)
            {
                var listAttch = attachmentPresent.Where(t => t.type == ConstContent.Image && !t.uploaded && !t.deleted).ToList();
                for (var i = 0; i < listAttch.Count; i++)
                {
                    // 4 is the content id passed for images, the same id counted under the images
                    // key in OpenScheduledActivity. The step id, when present, makes the service
                    // treat the file as a step picture.
                    StartAttachmentUploading(listAttch[i].path, Storage.CurrentScheduledActivity.ScheduledActivityId, 4, listAttch[i].stepId);
                    
                    // The flag is set as soon as the service is started, without waiting for the
                    // upload to complete, so a second save does not upload the same image twice.
                    listAttch[i].uploaded = true;
                } 
                
            }
            if (ActivityExecuteAttachmentVideosModified)
            {
                for (int i = 0; i < _AttachmentVideos.Count; i++)
                    StartAttachmentUploading(_AttachmentVideos[i], Storage.CurrentScheduledActivity.ScheduledActivityId, 5);

                _AttachmentVideos.Clear();
            }
            if (ActivityExecuteAttachmentAudiosModified)
            {
                for (int i = 0; i < _AttachmentAudios.Count; i++)
                    StartAttachmentUploading(_AttachmentAudios[i], Storage.CurrentScheduledActivity.ScheduledActivityId, 7);

                _AttachmentAudios.Clear();
            }
            if (ActivityExecuteAttachmentFilesModified)
            {
                for (int i = 0; i < _AttachmentFiles.Count; i++)
                    StartAttachmentUploading(_AttachmentFiles[i], Storage.CurrentScheduledActivity.ScheduledActivityId, 6);

                _AttachmentFiles.Clear();
            }


            if (ReloadCurrentRunningActivityAdditionalInformation &&
                (ActivityExecuteMyNotesModified || ActivityExecuteStepsModified || ActivityExecuteTimeSpentModified))
            {
                Storage.CurrentRunningActivityAdditionalInformation = await UILockManager.Execute(RepoManager.ScheduledActivityRepository.GetRunningActivityAdditionalInformation(Storage.CurrentScheduledActivity.ActivityPartecipation));
            }

            return true;
        }

        /// <summary>
        /// Continuation form used by the back key and by swipes. It does everything the other
        /// overload does, and also sends time and notes, and all step values with their notes, when
        /// the matching flags are raised. It then calls Function with FunctionParameter, or with
        /// true if something was saved and false if not. For example, back with no changes calls
        /// OnBack(false), and a next swipe calls OpenScheduledActivity(false).
        /// </summary>
        private async void SaveActivityExecuteChanges(Func<bool, Task<bool>> Function, bool? FunctionParameter)
        {
            bool ActivityExecuteMyNotesModified = false;
            bool ActivityExecuteStepsModified = false;
            bool ActivityExecuteTimeSpentModified = false;
            bool ActivityExecuteAttachmentImagesModified = false;
            bool ActivityExecuteAttachmentVideosModified = false;
            bool ActivityExecuteAttachmentAudiosModified = false;
            bool ActivityExecuteAttachmentFilesModified = false;

            IsThereAnyModificationNotSaved(ref ActivityExecuteMyNotesModified, ref ActivityExecuteStepsModified, ref ActivityExecuteTimeSpentModified,
                ref ActivityExecuteAttachmentImagesModified, ref ActivityExecuteAttachmentVideosModified,
                ref ActivityExecuteAttachmentAudiosModified, ref ActivityExecuteAttachmentFilesModified);

            if (ActivityExecuteMyNotesModified || ActivityExecuteStepsModified || ActivityExecuteTimeSpentModified ||
                ActivityExecuteAttachmentImagesModified || ActivityExecuteAttachmentVideosModified ||
                ActivityExecuteAttachmentAudiosModified || ActivityExecuteAttachmentFilesModified)
            {
                if (ActivityExecuteMyNotesModified || ActivityExecuteStepsModified || ActivityExecuteTimeSpentModified ||
                    ActivityExecuteAttachmentImagesModified || ActivityExecuteAttachmentVideosModified ||
                    ActivityExecuteAttachmentAudiosModified || ActivityExecuteAttachmentFilesModified)
                {
                    await UILockManager.Execute(RepoManager.ScheduledActivityRepository.SetSchedActivityPartecipation(
                        Storage.CurrentScheduledActivity.ScheduledActivityId));
                }

                if (ActivityExecuteMyNotesModified || ActivityExecuteTimeSpentModified)
                {
                    await UILockManager.Execute(RepoManager.ScheduledActivityRepository.SetSchedActivityPartecipationDetail(
                        Storage.CurrentScheduledActivity.ScheduledActivityId,
                        _StartDateTime.Hour, _StartDateTime.Minute, _ActivityMyNotes.GetBody()));
                }

                if (ActivityExecuteStepsModified)
                {
                    // Note texts are collected in step order, so they line up with _StepsChecked
                    // by index in the bulk upload.
                    List<string> StepsNotes = new List<string>();
                    foreach (var Step in _StepsNotes)
                    {
                        StepsNotes.Add(Step.Text);
                    }

                    await UILockManager.Execute(RepoManager.ScheduledActivityRepository.UploadActivityExecute_StepStateAndComment(
                        Storage.CurrentScheduledActivity.ScheduledActivityId, _StepsChecked, StepsNotes));
                }

                if (ActivityExecuteAttachmentImagesModified)
                {
                    var listAttch = attachmentPresent.Where(t => t.type == ConstContent.Image && !t.uploaded && !t.deleted).ToList();
                    for (var i = 0; i < listAttch.Count; i++)
                    {
                        StartAttachmentUploading(listAttch[i].path, Storage.CurrentScheduledActivity.ScheduledActivityId, 4, listAttch[i].stepId);
                        listAttch[i].uploaded = true;
                    }
                }
                if (ActivityExecuteAttachmentVideosModified)
                {
                    for (int i = 0; i < _AttachmentVideos.Count; i++)
                        StartAttachmentUploading(_AttachmentVideos[i], Storage.CurrentScheduledActivity.ScheduledActivityId, 5);

                    _AttachmentVideos.Clear();
                }
                if (ActivityExecuteAttachmentAudiosModified)
                {
                    for (int i = 0; i < _AttachmentAudios.Count; i++)
                        StartAttachmentUploading(_AttachmentAudios[i], Storage.CurrentScheduledActivity.ScheduledActivityId, 7);

                    _AttachmentAudios.Clear();
                }
                if (ActivityExecuteAttachmentFilesModified)
                {
                    for (int i = 0; i < _AttachmentFiles.Count; i++)
                        StartAttachmentUploading(_AttachmentFiles[i], Storage.CurrentScheduledActivity.ScheduledActivityId, 6);

                    _AttachmentFiles.Clear();
                }

                Toast.MakeText(this, "Upload started!", ToastLength.Short).Show();
                if (FunctionParameter == null)
                {
                    await Function(true);
                }
                else
                {
                    await Function((bool)FunctionParameter);
                }

            }
            else
            {
                // When nothing changed, Function is called without being awaited, so this method
                // returns before the continuation finishes.
                if (FunctionParameter == null)
                {
                    Function(false);
                }
                else
                {
                    Function((bool)FunctionParameter);
                }
            }
        }

        public void StartAttachmentUploading(string _AttachmentFiles, int scheduledActId, int ContentType, int? _ActivityStepId = null)
        {
            string[] value = _AttachmentFiles.Split('/');

            Intent intent = new Intent(this, typeof(DBSyncService));
            if (_AttachmentFiles.Contains("file://"))
            {
                intent.PutExtra("FilePath", _AttachmentFiles.Remove(0, "file://".Length));
            }
            else
            {
                intent.PutExtra("FilePath", _AttachmentFiles);
            }

            intent.PutExtra("ScheduledActivityId", scheduledActId);
            intent.PutExtra("IsStepPicture", false);
            if (_ActivityStepId != null)
            {
                intent.PutExtra("ScheduledActivityStepId", _ActivityStepId.Value);
                intent.PutExtra("IsStepPicture", true);
            }
            intent.PutExtra("ContentId", ContentType);
            intent.PutExtra("BackGroundActionType", "UploadAtt");
            intent.PutExtra("FileName", value[value.Length - 1]);
            StartService(intent);

        }


        /// <summary>
        /// Re-encodes the image as JPEG at quality 30 in the same file and keeps its pixel size.
        /// The bitmap is decoded before FileMode.Create truncates the file, so the order of these
        /// two steps must stay as it is.
        /// </summary>
        public string ResizeImage(string sourceFilePath)
        {
            Bitmap bitmap = BitmapFactory.DecodeFile(sourceFilePath);
            using (System.IO.FileStream fileStream = new System.IO.FileStream(sourceFilePath, System.IO.FileMode.Create))
            {
                bitmap.Compress(Bitmap.CompressFormat.Jpeg, 30, fileStream);
            }
            return sourceFilePath;
        }

        /// <summary>
        /// Reads the appSettings add entries into a key-to-value dictionary and returns the value
        /// for "Compress". A missing key gives a default pair whose Value is null, so the "Yes"
        /// comparison fails. Duplicate keys make ToDictionary throw, and a missing file makes
        /// XDocument.Load throw.
        /// </summary>
        private string GetCompressValue(string path)
        {
            var _ConfigureConfig = XDocument.Load(path);
                    return _ConfigureConfig.Root.Element("appSettings").Elements("add").ToDictionary(a => (string)a.Attribute("key"),
                    a => (string)a.Attribute("value")).FirstOrDefault(x => x.Key == "Compress").Value;
        }

        /// <summary>
        /// Handles results by request code. Camera results add a step picture. Code-0 results are
        /// told apart by which extra is present: edited notes, an edited step note, or a return
        /// from the attachments page. The slide direction and the MainMenu jump are then handled
        /// for any result code whose data carries a Data URI.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            string FilePath = string.Empty;

            // Recreates the list if it is null, so the result handlers below can add to it.
            if (attachmentPresent == null)
                attachmentPresent = new List<LocalAttachmentManager>();

            if (resultCode == Result.Ok)
            {
                switch (requestCode)
                {
                    case PICTURE_FROM_STEP:
                        FilePath = "file://" + _File.AbsolutePath;
                        PicStepAdding.path = FilePath;

                        if (GetCompressValue(configPath) == "Yes")
                            ResizeImage(_File.AbsolutePath);

                        if (attachmentPresent!=null)
                        {
                            attachmentPresent.Add(PicStepAdding);

                            // A picture now exists, so only the two picture icons can be chosen.
                            // The note+picture icon is used when either the stored note or the
                            // local note text is not empty.
                            if (!String.IsNullOrEmpty(Storage.CurrentRunningActivityAdditionalInformation.ActivitySteps[ActivityStepOrder].Note) 
                                || !String.IsNullOrEmpty(_StepsNotes[ActivityStepOrder].Text))
                            {
                                _ListSteps[ActivityStepOrder].SetImageArrow(Resource.Drawable.Activity_note_yellowtriangle_bluepicture);
                            }
                            else
                            {
                                _ListSteps[ActivityStepOrder].SetImageArrow(Resource.Drawable.Activity_picture);
                            }

                            if(PicStepIndex!=null)
                            {
                                if (PicStepIndex.Exists(p => p == ActivityStepId))
                                {
                                    PicStepIndex.Add(ActivityStepOrder);
                                }
                            }

                            // The counter includes stored images as well as new ones, because it
                            // counts every non-deleted image entry. For example, two stored images
                            // and one capture show "3".
                            _ActivityAddAttachments.SetImageNumber(0, 0,attachmentPresent.Count(t=>!t.deleted && t.type==ConstContent.Image).ToString(), Resource.Style.TextViewStyleAttachmentButtonNumber);
                        }

                        break;
                    default:
                        if (data.GetStringExtra("EditTextPage_AddNotes") != null)
                        {
                            // The edited notes are shown and saved at once, together with the
                            // currently selected time.
                            _ActivityMyNotes.Set("ADD NOTES:", "write some notes", data.GetStringExtra("EditTextPage_AddNotes"));
                            await UILockManager.Execute(RepoManager.ScheduledActivityRepository.SetSchedActivityPartecipationDetail(
                                Storage.CurrentScheduledActivity.ScheduledActivityId,
                                new int?(_StartDateTime.Hour),
                                new int?(_StartDateTime.Minute),
                                data.GetStringExtra("EditTextPage_AddNotes")));
                        }
                        else if (data.GetStringExtra("ActivityExecute_StepsBody") != null)
                        {
                            // The position comes from the extra and defaults to 0. The step's
                            // current check state is sent again unchanged along with the new note,
                            // so this upload changes only the note.
                            rides.protocol.StepState SSL = Storage.CurrentRunningActivityAdditionalInformation.ActivitySteps.Find(SS => SS.ActivityStepId == Storage.CurrentScheduledActivity.Activity.ActivitySteps[data.GetIntExtra("ActivityExecute_SubjectPosition", 0)].ActivityStepId);

                            bool? tempChecked;
                            if (SSL.State == rides.protocol.StepState.CheckState.LeftCheck)
                            {
                                tempChecked = true;
                            }
                            else if (SSL.State == rides.protocol.StepState.CheckState.RightCheck)
                            {
                                tempChecked = false;
                            }
                            else
                            {
                                tempChecked = null;
                            }

                            await UILockManager.Execute(RepoManager.ScheduledActivityRepository.UploadActivityExecute_SingleStepState(
                                Storage.CurrentScheduledActivity.ScheduledActivityId,
                                tempChecked,
                                Storage.CurrentScheduledActivity.Activity.ActivitySteps[data.GetIntExtra("ActivityExecute_SubjectPosition", 0)].ActivityStepId,
                                data.GetStringExtra("ActivityExecute_StepsBody"),
                                GPSLocationManager.GPSLatitude(),
                                GPSLocationManager.GPSLongitude()));

                            // Keeps both local copies in line with the note just saved. The
                            // Storage copy is looked up by position.
                            _StepsNotes[data.GetIntExtra("ActivityExecute_SubjectPosition", 0)].Text = data.GetStringExtra("ActivityExecute_StepsBody");
                            Storage.CurrentRunningActivityAdditionalInformation.ActivitySteps[data.GetIntExtra("ActivityExecute_SubjectPosition", 0)].Note = data.GetStringExtra("ActivityExecute_StepsBody");

                            // "CommentAdded" means the step now has a note. The icon is recomputed
                            // with notePresent true, and a picture counts as present when a
                            // non-deleted attachment has this step order.
                            if(data.GetStringExtra("ActivityExecute_ChangeArrow").Equals("CommentAdded"))
                            {
                                SetStepPicNoteIcon(data.GetIntExtra("ActivityExecute_SubjectPosition", 0), true, attachmentPresent.Any(t=>!t.deleted && t._stepOder==data.GetIntExtra("ActivityExecute_SubjectPosition",0)),Storage.CurrentScheduledActivity.Activity.ActivitySteps[data.GetIntExtra("ActivityExecute_SubjectPosition", 0)].PictureRequired);

                            }                        
                        }
                        else if(data.GetStringExtra("ReturnedPage").CompareTo("ActivityAttachments")==0)
                        {
                            // Makes the image entries match the list returned by the images page.
                            // Any entry not yet uploaded whose path is missing from that list is
                            // flagged deleted, and if it was a step picture its step loses its
                            // picture icon. Any returned path not yet known is added as a new
                            // image without a step. For example, pending A (step 2) and B with
                            // returned B and C gives A deleted, C added, and a count of the
                            // remaining images.
                            if (data.GetStringArrayListExtra("LocalImagesAttachments") != null)
                            {
                                var temp = data.GetStringArrayListExtra("LocalImagesAttachments").ToList();
                                if (attachmentPresent.Any() || temp !=null)
                                {
                                    foreach (var att in attachmentPresent.Where(t=>!t.uploaded).ToList())
                                    {
                                        if (!temp.Exists(t => t.Equals(att.path)))
                                        {
                                            att.deleted = true;
                                            if(att._stepOder != null)
                                                SetStepPicNoteIcon(att._stepOder.Value, !String.IsNullOrEmpty(Storage.CurrentRunningActivityAdditionalInformation.ActivitySteps[att._stepOder.Value].Note),false,Storage.CurrentScheduledActivity.Activity.ActivitySteps[att._stepOder.Value].PictureRequired);
                                        }
                                    }

                                    foreach (var att in temp)
                                    {
                                        if (!attachmentPresent.Exists(t => t.path.Equals(att)))
                                        {
                                            var __att = new LocalAttachmentManager(ConstContent.Image, att,null, null,null,false);
                                            attachmentPresent.Add(__att);
                                        }
                                    }

                                    var _ImagesNum = attachmentPresent.Count(t=>!t.deleted && t.type==ConstContent.Image);

                                    _ActivityAddAttachments.SetImageNumber(0, 0, _ImagesNum.ToString(),
                                    Resource.Style.TextViewStyleAttachmentButtonNumber);

                                    
                                }

                                // "+" comes back only when no non-deleted entry of any type
                                // remains.
                                if (attachmentPresent.Count(t=>!t.deleted) == 0)
                                {
                                    _ActivityAddAttachments.SetImageNumber(0, 0, "+", Resource.Style.TextViewStyleAttachmentButtonPlus);
                                }             
                                
                            }
                            // The pending video list is replaced by the returned one. The button
                            // shows the stored count plus the pending count, so 2 stored and 3
                            // pending show "5". With nothing pending, it shows the stored count,
                            // or "+" when that is 0. Audios and files follow the same rule.
                            if (data.GetStringArrayListExtra("LocalVideosAttachments") != null)
                            {
                                if (_AttachmentVideos != null)
                                {
                                    _AttachmentVideos.Clear();
                                }
                                _AttachmentVideos = data.GetStringArrayListExtra("LocalVideosAttachments").ToList();
                                if (_AttachmentVideos != null && _AttachmentVideos.Count > 0)
                                {
                                    _ActivityAddAttachments.SetImageNumber(0, 1, (_VideosNumber + _AttachmentVideos.Count).ToString(),
                                        Resource.Style.TextViewStyleAttachmentButtonNumber);
                                }
                                else
                                {
                                    if (_VideosNumber > 0)
                                    {
                                        _ActivityAddAttachments.SetImageNumber(0, 1, _VideosNumber.ToString(),
                                            Resource.Style.TextViewStyleAttachmentButtonNumber);
                                    }

                                    else
                                    {
                                        _ActivityAddAttachments.SetImageNumber(0, 1, "+", Resource.Style.TextViewStyleAttachmentButtonPlus);
                                    }

                                }
                            }
                            if (data.GetStringArrayListExtra("LocalAudiosAttachments") != null)
                            {
                                if (_AttachmentAudios != null)
                                {
                                    _AttachmentAudios.Clear();
                                }
                                _AttachmentAudios = data.GetStringArrayListExtra("LocalAudiosAttachments").ToList();
                                if (_AttachmentAudios != null && _AttachmentAudios.Count > 0)
                                {
                                    _ActivityAddAttachments.SetImageNumber(0, 2, (_AudiosNumber + _AttachmentAudios.Count).ToString(),
                                        Resource.Style.TextViewStyleAttachmentButtonNumber);
                                }
                                else
                                {
                                    if (_AudiosNumber > 0)
                                    {
                                        _ActivityAddAttachments.SetImageNumber(0, 2, _AudiosNumber.ToString(),
                                            Resource.Style.TextViewStyleAttachmentButtonNumber);
                                    }

                                    else
                                    {
                                        _ActivityAddAttachments.SetImageNumber(0, 2, "+", Resource.Style.TextViewStyleAttachmentButtonPlus);
                                    }
                                }
                            }
                            if (data.GetStringArrayListExtra("LocalFilesAttachments") != null)
                            {
                                if (_AttachmentFiles != null)
                                {
                                    _AttachmentFiles.Clear();
                                }
                                _AttachmentFiles = data.GetStringArrayListExtra("LocalFilesAttachments").ToList();
                                if (_AttachmentFiles != null && _AttachmentFiles.Count > 0)
                                {
                                    _ActivityAddAttachments.SetImageNumber(0, 3, (_FilesNumber + _AttachmentFiles.Count).ToString(),
                                        Resource.Style.TextViewStyleAttachmentButtonNumber);
                                }
                                else
                                {
                                    if (_FilesNumber > 0)
                                    {
                                        _ActivityAddAttachments.SetImageNumber(0, 3, _FilesNumber.ToString(),
                                            Resource.Style.TextViewStyleAttachmentButtonNumber);
                                    }

                                    else
                                    {
                                        _ActivityAddAttachments.SetImageNumber(0, 3, "+", Resource.Style.TextViewStyleAttachmentButtonPlus);
                                    }
                                }
                            }
                        }
                        
                        break;
                }
            }
            

                // This part runs whether or not the result was Ok, but only when data and its Data
                // URI exist. The Translation extra chooses the closing animation. A return marked
                // MainMenu passes "MainMenu" on through OnBack.
                if (data != null && data.Data != null)
                {
                    if (data.GetStringExtra("Translation").CompareTo("TopToBottom") == 0)
                    {
                        this.OverridePendingTransition(Resource.Animation.top_in, Resource.Animation.bottom_out);
                    }
                    else if (data.GetStringExtra("Translation").CompareTo("LeftToRight") == 0)
                    {
                        this.OverridePendingTransition(Resource.Animation.left_in, Resource.Animation.right_out);
                    }

                    if (data.GetStringExtra("PreviousPage") == "MainMenu")
                    {
                        OnBack("MainMenu");
                    }
                }
            
        }

        /// <summary>
        /// Chooses one of six arrow icons from whether the step has a note and whether it has a
        /// picture. The required flag matters only when there is no picture. For example, a note
        /// with no picture on a required step shows the note plus mandatory-picture icon.
        /// </summary>
        private void SetStepPicNoteIcon(int stepOrder, bool notePresent,bool picPresent, bool picRequired)
        {
            if (notePresent)
            {
                if (picPresent)
                {
                    _ListSteps[stepOrder].SetImageArrow(Resource.Drawable.Activity_note_yellowtriangle_bluepicture);
                }
                else
                {
                    if (picRequired)
                    {
                        _ListSteps[stepOrder].SetImageArrow(Resource.Drawable.Activity_note_blackpicturemandatory_yellowtriangle);
                    }
                    else
                    {
                        _ListSteps[stepOrder].SetImageArrow(Resource.Drawable.Activity_note_yellowtriangle);
                    }
                }
            }
            else
            {
                if (picPresent)
                {
                    _ListSteps[stepOrder].SetImageArrow(Resource.Drawable.Activity_picture);
                }
                else
                {
                    if (picRequired)
                    {
                        _ListSteps[stepOrder].SetImageArrow(Resource.Drawable.Activity_blackpicturemandatory);
                    }
                    else
                    {
                        _ListSteps[stepOrder].SetImageArrow(Resource.Drawable.Activity_NONOTE_NOPICTURE);
                    }
                }
            }
        }


        /// <summary>
        /// Back saves pending changes first and then calls OnBack with whether anything was saved.
        /// Returning true consumes the key. The save is async void, so this method returns before
        /// the page finishes.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                SaveActivityExecuteChanges(OnBack, null);
            }
            else
            {
                return base.OnKeyDown(keyCode, e);
            }

            return true;
        }

        /// <summary>
        /// Touches go to the gesture detector first. A fling that SwipeListener reports as handled
        /// is not passed on to child views, and every other touch goes through the usual dispatch.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            if (_GestureDetector != null)
            {
                if (_GestureDetector.OnTouchEvent(e))
                {
                    return true;
                }
            }
            return base.DispatchTouchEvent(e);
        }

        /// <summary>
        /// Consumes any touch that no child view handled.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            return true;
        }

        /// <summary>
        /// These members satisfy GestureDetector.IOnGestureListener. The detector built in OnCreate
        /// is given SwipeListener, not this activity.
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

        /// <summary>
        /// Turns horizontal flings into moves between scheduled activities. Both thresholds are
        /// given in dp and converted to pixels before comparing. A leftward fling, where the start
        /// x is greater than the end x, goes to the next entry, and a rightward fling goes to the
        /// previous one. Pending changes are saved first, with OpenScheduledActivity as the
        /// continuation.
        /// </summary>
        private class SwipeListener : GestureDetector.SimpleOnGestureListener
        {
            ActivityExecute _ActivityExecute;

            public SwipeListener(ActivityExecute activityExecute)
            {
                _ActivityExecute = activityExecute;
            }

            public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
            {
                // While the shared connection flag is false, no fling is consumed, so the touch
                // goes on to the normal views.
                if (!Storage.ConnectionPresent)
                {
                    return false;
                }

                // For example, a fling from x 600 to x 200 moves 400 pixels left. It counts when
                // 400 is above the converted DISTANCE_THRESHOLD and the absolute horizontal speed
                // is above the converted VELOCITY_THRESHOLD.
                if (e1.GetX() - e2.GetX() > _ActivityExecute.ConvertDpToPixels(RRConstants.DISTANCE_THRESHOLD) && Math.Abs(velocityX) > _ActivityExecute.ConvertDpToPixels(RRConstants.VELOCITY_THRESHOLD))
                {
                    // There must be an entry after this one. With 5 entries, position 4 cannot go
                    // further, and the fling is then reported as not handled.
                    if (_ActivityExecute._ScheduledActivityListPosition < Storage.ScheduledActivityList.Count - 1)
                    {
                        _ActivityExecute.SaveActivityExecuteChanges(_ActivityExecute.OpenScheduledActivity, false);
                        return true;
                    }
                    else return false;
                }
                else if (e2.GetX() - e1.GetX() > _ActivityExecute.ConvertDpToPixels(RRConstants.DISTANCE_THRESHOLD) && Math.Abs(velocityX) > _ActivityExecute.ConvertDpToPixels(RRConstants.VELOCITY_THRESHOLD))
                {
                    // Position 0 has no previous entry, so the fling is reported as not handled.
                    if (_ActivityExecute._ScheduledActivityListPosition > 0)
                    {
                        _ActivityExecute.SaveActivityExecuteChanges(_ActivityExecute.OpenScheduledActivity, true);
                        return true;
                    }
                    else return false;
                }

                return false;
            }
        }

        /// <summary>
        /// Reacts only to changes of the lock manager's IsBusy property. It shows a "Busy" dialog
        /// while a wrapped call runs and hides it afterwards. After either change, a non-empty
        /// ErrorMessage on the manager is shown as a long toast.
        /// </summary>
        public override void Activity_OnBusy(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == Common.GetPropertyName(() => ((UILockManager)sender).IsBusy))
            {
                UILockManager _LockManager = sender as UILockManager;
                if (_LockManager != null && _LockManager.IsBusy)
                {
                    PresentationManager.ShowMessageDialog(this, "Busy", "Retrieving ....", false, null);
                }
                else
                {
                    PresentationManager.HideMessageDialog();
                }

                if (_LockManager != null)
                {
                    string message = _LockManager.ErrorMessage;
                    if (!string.IsNullOrEmpty(message))
                    {
                        Toast.MakeText(this, message, ToastLength.Long).Show();
                    }
                }
            }
        }
    }
}
