/*
 * Builds the Android screen used to create a new activity or carry on an existing scheduled one,
 * filling a form from intent extras and from the shared Storage state (current scheduled activity,
 * running information, scheduled-activity list). OnCreate chooses between create mode and edit
 * mode from whether Storage already holds a scheduled activity with an Activity, and lays out the
 * title, priority, subject, notes, time and attachment widgets to match. The FINISH, PAUSE and
 * CREATE buttons create the record if needed, write the form through the repositories via
 * UILockManager, and then set the state to closed or paused. Change detection compares the form
 * with the stored record, and pending local attachment paths are uploaded through DBSyncService. A
 * horizontal swipe asks whether to save, then finishes with a result that tells the caller which
 * neighbouring scheduled activity to open.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Util;
using Android.Net;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Provider;


using Java.Lang;
using Java.Util;
using Java.IO;
using Java.Util.Logging;

using Android.Content.PM;
using rides.protocol;
using Briteria.Resources.UserControls;
using Briteria.Utils;
using Briteria.UIEntities.Entities;
using Briteria.BusinessLogic;
using Briteria.DataBuffer;


namespace Briteria.Resources.Pages
{    
	/// <summary>
	/// Activity screen for one activity. It implements GestureDetector.IOnGestureListener, but the
	/// swipe navigation is done by the nested SwipeListener that _GestureDetector is built with.
	/// </summary>
	[Activity(Label = "Execute Activity", Icon = "@drawable/BriteriaLogo", Theme = "@style/Theme.NoTitle")]
    class ActivityNew : UActivity, GestureDetector.IOnGestureListener
    {
        /// <summary>
        /// Set once in OnCreate. It is true when Storage has no current scheduled activity with an
        /// Activity. It chooses an editable or read-only title, editable or preset priority, the
        /// TYPE options, whether a CREATE button is added, and the activity type id that
        /// GetSelectedActivityType returns.
        /// </summary>
        private bool CreateNewActivity;
        
        /// <summary>
        /// Only one of _EditTitle and _ViewTitle is created, depending on CreateNewActivity.
        /// GetActivityTitle checks whether _EditTitle is null to decide which one to read.
        /// </summary>
        private UGen_EditText _EditTitle;
        private UGen_TableTextView _ViewTitle;
        /// <summary>
        /// Row showing the chosen category or ride. It is clickable only when the page was opened
        /// from MenuActivity.
        /// </summary>
        private UGen_ListItemButton _SelectSubject;
        /// <summary>
        /// List positions returned by the SelectSubject page. They are passed back to that page so
        /// the earlier choice shows as selected.
        /// </summary>
        private List<Java.Lang.Integer> _SelectSubjects;
        /// <summary>
        /// Three mutually exclusive boxes, High, Medium and Low, which map to urgency code ids 3, 2
        /// and 1 in both directions.
        /// </summary>
        private UGen_TableCheckBox _Priority;
        /// <summary>
        /// In create mode this holds two boxes, Inspection (type id 3) and Maintenance (type id 1).
        /// Otherwise it holds a single "Alarm" entry.
        /// </summary>
        private UGen_TableCheckBox _Type;
        /// <summary>
        /// Notes field that cannot be typed into. Tapping it opens EditTextPage, and
        /// OnActivityResult writes the returned text back.
        /// </summary>
        private UGen_EditText _MyNotes;
        /// <summary>
        /// Time-spent picker. Its value is read when a record is created and when all fields are
        /// checked.
        /// </summary>
        private UGen_SelectTime _SelectTime;
        /// <summary>
        /// One-row, four-column table of attachment buttons: images, videos, voice messages, files.
        /// </summary>
        private UGen_TableButtons _ActivityAddAttachments;

        /// <summary>
        /// Count of attachments of this type already stored on the server, read from intent extras.
        /// The button label adds the count of local, unsaved paths to it.
        /// </summary>
        private int _ImagesNumber;
        /// <summary>
        /// Local paths picked on the ActivityAttachments page but not yet uploaded.
        /// OnActivityResult replaces the whole list. It is cleared after upload or after the files
        /// are deleted when the user discards changes.
        /// </summary>
        private IList<string> _AttachmentImages;
        private int _VideosNumber;
        private IList<string> _AttachmentVideos;
        private int _AudiosNumber;
        private IList<string> _AttachmentAudios;
        private int _FilesNumber;
        private IList<string> _AttachmentFiles;

        /// <summary>
        /// Index into Storage.ScheduledActivityList for the activity shown. A swipe moves it by one
        /// before the page finishes, and PAUSE writes the new state back at this index.
        /// </summary>
        private int _ScheduledActivityListPosition;

        private int RideId;
        /// <summary>
        /// Ride loaded in OnCreate when the intent carries a RideId. SelectedCategoryRide builds
        /// the subject from it.
        /// </summary>
        private Ride PlcAlarmRide;

        /// <summary>
        /// Created only when swiping is allowed and there is more than one scheduled activity. Left
        /// null otherwise, and DispatchTouchEvent checks for that.
        /// </summary>
        private GestureDetector _GestureDetector;

        /// <summary>
        /// Moves to the neighbouring scheduled activity. It shifts the list position, loads that
        /// record into Storage, counts its attachments per content id into result extras, and
        /// finishes with the intent as result so the calling page can open the new position. It is
        /// reached only through SaveActivityNewChanges(Func, bool?) from SwipeListener, with true
        /// for the previous item. Example: at position 2, a right swipe calls it with true, giving
        /// position 1 and translation "LeftToRight".
        /// </summary>
        private async Task<bool> OpenScheduledActivity(bool isPreviousScheduledActivity)
        {            
            Intent changePage = new Intent();

            if (isPreviousScheduledActivity == true)
            {
                // SwipeListener has already checked that the position stays within 0..Count-1, so
                // no bounds check is made here.
                _ScheduledActivityListPosition--;
                changePage.PutExtra("TranslationForNextPage", "LeftToRight");
            }
            else
            {
                _ScheduledActivityListPosition++;
                changePage.PutExtra("TranslationForNextPage", "RightToLeft");
            }
            changePage.PutExtra("ScheduledActivityListPosition", _ScheduledActivityListPosition);
            
            // The key of each list entry is the scheduled activity id. The record is fetched again
            // rather than taken from the list so the page gets its current fields.
            Storage.CurrentScheduledActivity = await UILockManager.Execute<ScheduledActivity>(RepoManager.ScheduledActivityRepository.GetScheduledActivity(Storage.ScheduledActivityList[_ScheduledActivityListPosition].Key));

            if (Storage.CurrentScheduledActivity != null)
            {
                List<rides.protocol.Attachment> ActivityAttachmentList = new List<rides.protocol.Attachment>();
                // An open ("aperta") activity takes attachments from the scheduled activity. Any
                // other state takes them from the underlying Activity.
                if (Storage.CurrentScheduledActivity.State == ActivityState.aperta)
                {
                    ActivityAttachmentList = await UILockManager.Execute<List<rides.protocol.Attachment>>(RepoManager.ActivityAttachmentRepository.GetAttachmentListFromScheduledActivity(Storage.CurrentScheduledActivity.ScheduledActivityId));
                }
                else
                {
                    ActivityAttachmentList = await UILockManager.Execute<List<rides.protocol.Attachment>>(RepoManager.ActivityAttachmentRepository.GetAttachmentListFromActivity(Storage.CurrentScheduledActivity.Activity.ActivityId));                    
                }

                // The stored value of the list entry chooses the extras. Any value other than 1
                // adds the counts for content ids 1 to 3. A value of 1 loads the running
                // additional information into Storage instead.
                if (Storage.ScheduledActivityList[_ScheduledActivityListPosition].Value != 1)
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
                    // Stored in Storage so the next page can prefill notes and time without
                    // fetching them again.
                    RunningActivityAdditionalInformation rBAAI = await UILockManager.Execute<RunningActivityAdditionalInformation>(RepoManager.ScheduledActivityRepository.GetRunningActivityAdditionalInformation(Storage.CurrentScheduledActivity.ActivityPartecipation));
                    Storage.CurrentRunningActivityAdditionalInformation = rBAAI;
                }

                // Counts per content id: 4 images, 5 videos, 6 files, 7 audios. Each extra key
                // matches what OnCreate reads back. Example: three attachments with ids 4, 4 and 7
                // give images 2, audios 1, videos 0 and files 0.
                if (ActivityAttachmentList != null)
                {
                    changePage.PutExtra("AttachmentsImagesNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 4));
                    changePage.PutExtra("AttachmentsVideosNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 5));
                    changePage.PutExtra("AttachmentsFilesNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 6));
                    changePage.PutExtra("AttachmentsAudiosNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == 7));
                }
            }
                        
            // Result.Canceled is only the carrier here. The caller reads the position, translation
            // and count extras from the intent.
            SetResult(Result.Canceled, changePage);
            Finish();

            return true;
        }

        /// <summary>
        /// Tells the base page which view holds the top navigator bar for inner pages.
        /// </summary>
        protected override int TopLayoutResourceId()
        {
            return Resource.Id.TopNavigatorBarInnerPages;
        }

		/// <summary>
		/// Base-class back handler. It leaves without flagging saved changes and forwards the
		/// optional target page.
		/// </summary>
		public override void OnBack(string previousPage = null)
		{
            OnBack(false, previousPage);
		}

        /// <summary>
        /// Matches Func&lt;bool, Task&lt;bool&gt;&gt; so it can be passed to
        /// SaveActivityNewChanges(Func, bool?) as the action to run after the save prompt. It
        /// delegates to the void overload.
        /// </summary>
        private async Task<bool> OnBack(bool saveActivityNewChanges)
        {
            OnBack(saveActivityNewChanges, null);            
            return true;
        }

        /// <summary>
        /// Ends the page. It clears the current scheduled activity so later pages don't see a stale
        /// one. When saving was requested it sets the pending-change flag so the list gets
        /// refreshed. It returns PreviousPage, either the one given or the one this page was opened
        /// with, so the caller can keep unwinding to it.
        /// </summary>
        private void OnBack(bool saveActivityNewChanges, string previousPage = null)
        {
            Storage.CurrentScheduledActivity = null;

            Intent exchangeData = new Intent();
            if (saveActivityNewChanges == true)
            {
                Storage.ActivitiesPendingChangeScheduledActivityList = true;
            }
            if (previousPage != null)
            {
                exchangeData.PutExtra("PreviousPage", previousPage);
            }
            else
            {
                exchangeData.PutExtra("PreviousPage", Intent.GetStringExtra("PreviousPage"));
            }

            exchangeData.PutExtra("Translation", "LeftToRight");
            SetResult(Result.Canceled, exchangeData);

            Finish();            
        }

        protected override void UpdateDateTimeDisplay()
        {	        	
			// Shows _StartDateTime as zero-padded HH:MM. For example, 7 h 5 min is shown as
			// "07:05".
			TextView lblTime = FindViewById<TextView>(Resource.Id.txt_btnSelectTime);
			lblTime.Text = string.Format("{0}:{1}", _StartDateTime.Hour.ToString().PadLeft(2, '0'), _StartDateTime.Minute.ToString().PadLeft(2, '0'));
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Points the shared receiver at this instance before refreshing the network indicator,
            // so status updates reach the page now visible.
            Briteria.UserInterface.Resources.Receivers.Receivers.BR.updateReceiverContext(this);
            refreshNetworkStatus();
        }

        /// <summary>
        /// Builds the form in a fixed order. Each widget is added to TheComponents as it is built,
        /// so the order of AddView calls is the order on screen. It is async void: the ride lookup
        /// for a RideId is awaited partway through, so the widgets after it are added only once
        /// that call returns.
        /// </summary>
        protected async override void OnCreate(Bundle bundle)
        {
            ((Briteria.UserInterface.Resources.pages.UnhandledExceptionApplication)Application).CurrentActivity = this;

            // Registering this page as the application's CurrentActivity comes before the base
            // OnCreate.
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.ActivityNew);

            // The caller must supply ActivityNewPath. It is the breadcrumb path, and it is also
            // forwarded to every child page opened from here.
            List<string> path = Intent.GetStringArrayListExtra("ActivityNewPath").ToList();

            Init(path);

            // The keyboard stays hidden on entry and the screen is locked to portrait.
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            RequestedOrientation = ScreenOrientation.Portrait;

            // Defaults to 0 when the extra is absent.
            _ScheduledActivityListPosition = Intent.GetIntExtra("ScheduledActivityListPosition", 0);
            // Swiping needs both DisableOnFling unset and more than one scheduled activity. The
            // last breadcrumb then gets a one-based "n/total" suffix. Example: position 0 of 5
            // adds " 1/5".
            if ((Intent.GetBooleanExtra("DisableOnFling", false) == false) && (Storage.ScheduledActivityList.Count > 1))
            {
                _GestureDetector = new GestureDetector(this, new SwipeListener(this));
                // The position in the breadcrumb is counted from 1, while
                // _ScheduledActivityListPosition counts from 0.
                path[path.Count - 1] = path[path.Count - 1] + " " + (_ScheduledActivityListPosition + 1) + "/" + Storage.ScheduledActivityList.Count;
            }

            SetPageTitle(path);

            LinearLayout.LayoutParams _DetailsLP = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            
            // Create mode is chosen by the absence of a stored record with an Activity, not by an
            // intent flag.
            if ((Storage.CurrentScheduledActivity != null) && (Storage.CurrentScheduledActivity.Activity != null))
            {
                CreateNewActivity = false;
            }
            else
            {
                CreateNewActivity = true;
            }

            //TITLE
            if (CreateNewActivity == true)
            {
                //--Title
                _EditTitle = new UGen_EditText(this);
                // Every widget is initialised with TheComponents as its parent before it is added
                // to that same layout.
                _EditTitle.Init(FindViewById<LinearLayout>(Resource.Id.TheComponents), false);
                _EditTitle.SetTextBold(true, true);
                _EditTitle.Set("TITLE:   ", "Insert a short description of activity", string.Empty);
                // The second argument is three eighths of the screen width with integer division.
                // Example: 1080 gives 3240 / 8 = 405. The same value is used on every row.
                _EditTitle.SetSeparatorSize(1, 3 * _WidthScreen / 8);

                (FindViewById<LinearLayout>(Resource.Id.TheComponents) as ViewGroup).AddView(_EditTitle._View, _DetailsLP);
            }
            else
            {
                _ViewTitle = new UGen_TableTextView(ApplicationContext);
                _ViewTitle.Init(FindViewById<LinearLayout>(Resource.Id.TheComponents), false);
                _ViewTitle.SetTableSize(1, 1);
                // Read-only title showing the stored short description. GetActivityTitle reads it
                // back from cell 0,0.
                _ViewTitle.SetElement(0, 0, "TITLE:   ", Storage.CurrentScheduledActivity.Activity.ShortDescr, null);
                _ViewTitle.SetTextBold(0, 0, true, true);
                _ViewTitle.SetSeparatorSize(1, 3 * _WidthScreen / 8);

                (FindViewById<LinearLayout>(Resource.Id.TheComponents) as ViewGroup).AddView(_ViewTitle._View, _DetailsLP);
            }

            //PRIORITY
            _Priority = new UGen_TableCheckBox(ApplicationContext);
            _Priority.Init(FindViewById<LinearLayout>(Resource.Id.TheComponents), false);
            _Priority.SetTableSize(1, 3, true);
            _Priority.SetTextBold(0, 0, true, true);
            if (CreateNewActivity == true)
            {
                // In create mode all three boxes start with no preset selection.
                _Priority.SetElement(0, 0, "PRIORITY", "High", Resource.Drawable.IMH, false);
                _Priority.SetElement(0, 1, string.Empty, "Medium", Resource.Drawable.IMM, false);
                _Priority.SetElement(0, 2, string.Empty, "Low", Resource.Drawable.IML, false);
            }
            else
            {
                // In edit mode the box whose urgency id matches the stored one is checked: 3 High,
                // 2 Medium, 1 Low. The stored activity must have an UrgencyCode here.
                _Priority.SetElement(0, 0, "PRIORITY", "High", Resource.Drawable.IMH, Storage.CurrentScheduledActivity.Activity.UrgencyCode.UrgencyCodeId == 3, true);
                _Priority.SetElement(0, 1, string.Empty, "Medium", Resource.Drawable.IMM, Storage.CurrentScheduledActivity.Activity.UrgencyCode.UrgencyCodeId == 2, true);
                _Priority.SetElement(0, 2, string.Empty, "Low", Resource.Drawable.IML, Storage.CurrentScheduledActivity.Activity.UrgencyCode.UrgencyCodeId == 1, true);
            }
            // The rule is exactly one selection, at least one and the others cleared on check.
            // This keeps GetSelectedUrgencyCode unambiguous.
            _Priority.MinSelectedChecked = 1;
            _Priority.MutualExclusionChecked = true;
            _Priority.SetSeparatorSize(1, 3 * _WidthScreen / 8);

            (FindViewById<LinearLayout>(Resource.Id.TheComponents) as ViewGroup).AddView(_Priority._View, _DetailsLP);

            //SELECT SUBJECT   
            _SelectSubjects = new List<Java.Lang.Integer>();
            
            _SelectSubject = new UGen_ListItemButton(this);
            _SelectSubject.Init(FindViewById<LinearLayout>(Resource.Id.TheComponents), false);
            _SelectSubject.SetTextBold(true, true);
            // The subject row's title text covers both a category and a ride, since either can be
            // chosen.
            _SelectSubject.Set(null, "CATEGORY/RIDE:", true);
            _SelectSubject.SetSeparatorSize(0, 0);

            // The row's root view is used as the click target, so the whole row opens the subject
            // picker.
            LinearLayout baseLL = (LinearLayout)_SelectSubject._View;
            // Only a page opened from MenuActivity lets the user pick a subject. Otherwise the
            // subject is fixed, taken from the ride given by RideId or from the stored activity.
            // The PreviousPage extra must be present for this comparison.
            if (Intent.GetStringExtra("PreviousPage").CompareTo("MenuActivity") == 0)
            {
                _SelectSubject.SetImageArrow(Resource.Drawable.Arrow);
                baseLL.Click += OnSelectSubject;
            }
            else
            {
                
                
                // -1 stands for "no RideId extra". The same check is repeated in
                // SelectedCategoryRide and GetSelectedActivityType, so those three places must
                // stay in step.
                if (Intent.GetIntExtra("RideId", -1) != -1) {
                    PlcAlarmRide = await UILockManager.Execute <Ride> (RepoManager.RideRepository.GetRideDetails (Intent.GetIntExtra ("RideId", 0)));
                    if (PlcAlarmRide != null) {
                        _SelectSubject.SetBody (PlcAlarmRide.Name, null);
                    }
                } else {
                    // When the stored activity has both a ride and a category, the category
                    // description wins because it is written second. SelectedCategoryRide follows
                    // the same order.
                    if (Storage.CurrentScheduledActivity.Activity.Ride != null)
                        _SelectSubject.SetBody(Storage.CurrentScheduledActivity.Activity.Ride.Name, null);

                    if (Storage.CurrentScheduledActivity.Activity.Category != null)
                        _SelectSubject.SetBody(Storage.CurrentScheduledActivity.Activity.Category.Description, null);            

                }
                              
            }

            (FindViewById<LinearLayout>(Resource.Id.TheComponents) as ViewGroup).AddView(_SelectSubject._View, _DetailsLP);

            
            //Type
            _Type = new UGen_TableCheckBox(ApplicationContext);
            _Type.Init(FindViewById<LinearLayout>(Resource.Id.TheComponents), false);
            _Type.SetSeparatorSize(1, 3 * _WidthScreen / 8);

            // In create mode, Inspection (type id 3) or Maintenance (type id 1) is preselected
            // from any activity type already in Storage. Otherwise a single fixed "Alarm" entry is
            // shown.
            if(CreateNewActivity == true)
            {
                _Type.SetTableSize(1, 2, true);
                _Type.SetTextBold(0, 0, true, true);
                if ((Storage.CurrentScheduledActivity != null) && (Storage.CurrentScheduledActivity.Activity != null) && (Storage.CurrentScheduledActivity.Activity.ActivityType != null))
                {
                    _Type.SetElement(0, 0, "TYPE", "Inspection", Resource.Drawable.IMInspection, Storage.CurrentScheduledActivity.Activity.ActivityType.ActivityTypeId == 3, false);
                    _Type.SetElement(0, 1, string.Empty, "Maintenance", Resource.Drawable.IMMaintenance, Storage.CurrentScheduledActivity.Activity.ActivityType.ActivityTypeId == 1, false);
                }
                else
                {
                    // default(bool?) is null, so neither box starts in a checked or unchecked
                    // state.
                    _Type.SetElement(0, 0, "TYPE", "Inspection", Resource.Drawable.IMInspection, default(bool?), false);
                    _Type.SetElement(0, 1, string.Empty, "Maintenance", Resource.Drawable.IMMaintenance, default(bool?), false);
                }                
                // Exactly one type is required when choices are offered.
                _Type.MinSelectedChecked = 1;
                _Type.MutualExclusionChecked = true;
            }
            else
            {
                _Type.SetTableSize(1, 1);
                _Type.SetTextBold(0, 0, true, true);
                _Type.SetElement(0, 0, "TYPE:   ", "Alarm", Resource.Drawable.IMAlarm, default(bool?), false);
            }


            //--MyNotes
            _MyNotes = new UGen_EditText(ApplicationContext);
            _MyNotes.Init(FindViewById<LinearLayout>(Resource.Id.TheComponents), false);
            _MyNotes.SetTextBold(true, true);
            // Prefilled with the first stored note, if the running information has at least one.
            // Otherwise it is null and the hint shows.
            _MyNotes.Set("ADD NOTES:", "Write some notes", (Storage.CurrentRunningActivityAdditionalInformation != null) && (Storage.CurrentRunningActivityAdditionalInformation.MyActivityNotes != null) && (Storage.CurrentRunningActivityAdditionalInformation.MyActivityNotes.Count > 0) ? Storage.CurrentRunningActivityAdditionalInformation.MyActivityNotes[0] : null);
            _MyNotes.SetSeparatorSize(1, 3 * _WidthScreen / 8);
            _MyNotes.SetBodySingleLine(false);

            EditText myNotesEditText = _MyNotes._View.FindViewById<EditText>(Resource.Id.genEditBody);

            // Setting the input type to Null stops direct typing. All edits go through
            // EditTextPage, which OnMyNotes_Click opens.
            myNotesEditText.InputType = Android.Text.InputTypes.Null;
            myNotesEditText.Click += OnMyNotes_Click;

            (FindViewById<LinearLayout>(Resource.Id.TheComponents) as ViewGroup).AddView(_MyNotes._View, _DetailsLP);

            //--Select Time
            _SelectTime = new UGen_SelectTime(this);
            _SelectTime.Init(FindViewById<LinearLayout>(Resource.Id.TheComponents), false);
            _SelectTime.SetTextBold(true, true);
            _SelectTime.SetText("Time spent to activity: ");
            // Starts from the stored time spent, or from today at 00:00.
            // CheckAllFieldsArePopulated treats 00:00 as not filled in.
            _StartDateTime = Storage.CurrentRunningActivityAdditionalInformation != null ? Storage.CurrentRunningActivityAdditionalInformation.TimeSpent : DateTime.Today; 
            _SelectTime.SetTime((DateTime?)_StartDateTime);
            (FindViewById<LinearLayout>(Resource.Id.TheComponents) as ViewGroup).AddView(_SelectTime._View, _DetailsLP);

            // The pending lists start empty on every page creation. IsThereAnyModificationNotSaved
            // treats any entry in them as an unsaved change.
            _AttachmentImages = new List<string>();
            _AttachmentVideos = new List<string>();
            _AttachmentAudios = new List<string>();
            _AttachmentFiles = new List<string>();
            //ADD ATTACHMENTS
            _ActivityAddAttachments = new UGen_TableButtons(ApplicationContext);
            _ActivityAddAttachments.Init(FindViewById<LinearLayout>(Resource.Id.TheComponents), false);
            _ActivityAddAttachments.SetTableSize(1, 4);
            _ActivityAddAttachments.SetTitle("ADD ATTACHMENTS:");
            _ActivityAddAttachments.SetTitleBold(true);

            ImageView _ImBtnImage;
            // Stored count from the intent. Zero shows an orange "+". Any other value shows the
            // number in blue, and OnActivityResult uses the same colours.
            _ImagesNumber = Intent.GetIntExtra("AttachmentsImagesNumber", 0);
            _ImBtnImage = new ImageView(this);
            _ImBtnImage.Click += OnImage_Click;
            _ActivityAddAttachments.SetElement(0, 0, Resource.Drawable.IMImage, "Images");
            if (_ImagesNumber == 0)
            {
                _ActivityAddAttachments.SetImageNumber(0, 0, "+", _ImBtnImage, Resource.Color.orange);
            }
            else
            {
                _ActivityAddAttachments.SetImageNumber(0, 0, _ImagesNumber.ToString(), _ImBtnImage, Resource.Color.blue);
            }


            // Videos follow the same pattern as images, in column 1.
            _VideosNumber = Intent.GetIntExtra("AttachmentsVideosNumber", 0);
            ImageView _ImBtnVideo = new ImageView(this);
            _ImBtnVideo.Click += OnVideo_Click;
            _ActivityAddAttachments.SetElement(0, 1, Resource.Drawable.IMVideo, "Videos");
            if (_VideosNumber == 0)
            {
                _ActivityAddAttachments.SetImageNumber(0, 1, "+", _ImBtnVideo, Resource.Color.orange);
            }
            else
            {
                _ActivityAddAttachments.SetImageNumber(0, 1, _VideosNumber.ToString(), _ImBtnVideo, Resource.Color.blue);
            }

            // Voice messages go in column 2, with their stored count from AttachmentsAudiosNumber.
            _AudiosNumber = Intent.GetIntExtra("AttachmentsAudiosNumber", 0);
            ImageView _ImBtnAudio = new ImageView(this);
            _ImBtnAudio.Click += OnAudio_Click;
            _ActivityAddAttachments.SetElement(0, 2, Resource.Drawable.IMAudio, "Voice m");
            if (_AudiosNumber == 0)
            {
                _ActivityAddAttachments.SetImageNumber(0, 2, "+", _ImBtnAudio, Resource.Color.orange);
            }
            else
            {
                _ActivityAddAttachments.SetImageNumber(0, 2, _AudiosNumber.ToString(), _ImBtnAudio, Resource.Color.blue);
            }

            // Files go in column 3, with their stored count from AttachmentsFilesNumber.
            _FilesNumber = Intent.GetIntExtra("AttachmentsFilesNumber", 0);
            ImageView _ImBtnFile = new ImageView(this);
            _ImBtnFile.Click += OnFile_Click;
            _ActivityAddAttachments.SetElement(0, 3, Resource.Drawable.IMFile, "Files");
            if (_FilesNumber == 0)
            {
                _ActivityAddAttachments.SetImageNumber(0, 3, "+", _ImBtnFile, Resource.Color.orange);
            }
            else
            {
                _ActivityAddAttachments.SetImageNumber(0, 3, _FilesNumber.ToString(), _ImBtnFile, Resource.Color.blue);
            }

            _ActivityAddAttachments.SetSeparatorSize(2, 0);

            (FindViewById<LinearLayout>(Resource.Id.TheComponents) as ViewGroup).AddView(_ActivityAddAttachments._View, _DetailsLP);


            //BUTTONS
            UGen_GroupButtons Buttons = new UGen_GroupButtons(ApplicationContext);
            // Three columns hold FINISH, PAUSE and, in create mode only, CREATE.
            Buttons.Init(FindViewById<LinearLayout>(Resource.Id.TheComponents), true);
            Buttons.SetNumberCols(3);
            Button print;

            // The same local variable is reused for each button. Each new Button is handed to the
            // group before the variable is reassigned.
            print = new Button(this);
            print.Text = "FINISH";
            print.Click += OnFinish_Click;
            Buttons.Set(print);

            print = new Button(this);
            print.Text = "PAUSE";
            print.Click += OnPause_Click;
            Buttons.Set(print);

            // Only a new activity can be saved without finishing or pausing it.
            if (CreateNewActivity == true)
            {
                print = new Button(this);
                print.Text = "CREATE";
                print.Click += OnCreate_Click;
                Buttons.Set(print);
            }
                       
        }

        /// <summary>
        /// Saves from the CREATE button. With confirmation on, it acts only when no record exists
        /// yet. It shows a YES/NO dialog and returns true right away, before the user answers. YES
        /// creates the record, loads its running information, marks it open, uploads pending items
        /// through SaveActivityNewChanges and closes the page. With confirmation off, it creates
        /// the record directly, or saves changes if one exists, and the page stays open.
        /// </summary>
        private async Task<bool> CreateAndSaveActivityNew()
        {
            if (RRConstants.ConfirmOperation)
            {
                
                // With confirmation on and a record already present, nothing is saved and the
                // method just returns.
                if (Storage.CurrentScheduledActivity == null)
                {
                    

                    Button ButtonYes = new Button(ApplicationContext);
                    ButtonYes.Text = "YES";
                    ButtonYes.Click += async delegate (object s2, EventArgs arg2)
                    {
                        // Creates the record from the form values in one call, including notes and
                        // time spent, so none of these is written separately afterwards.
                        ScheduledActivity schedActivity = await UILockManager.Execute(RepoManager.ScheduledActivityRepository.CreateNewScheduledActivity(_EditTitle.GetBody(),
                        SelectedCategoryRide(), GetSelectedUrgencyCode(_Priority),
                            GetSelectedActivityType(_Type), null, null,
                            _MyNotes.GetBody(), _SelectTime.GetTime()));
                        Storage.CurrentScheduledActivity = schedActivity;

                        if (Storage.CurrentScheduledActivity != null)
                        {
                            RunningActivityAdditionalInformation rBAAI = await UILockManager.Execute(RepoManager.ScheduledActivityRepository.GetRunningActivityAdditionalInformation(Storage.CurrentScheduledActivity.ActivityPartecipation));
                            Storage.CurrentRunningActivityAdditionalInformation = rBAAI;

                            // SetSchedActivityStatus receives both the new state and the current
                            // one. Storage's copy of the state is updated only after the call, so
                            // the next status change passes the correct current state.
                            await UILockManager.Execute(RepoManager.ScheduledActivityRepository.SetSchedActivityStatus(ActivityState.aperta, Storage.CurrentScheduledActivity.State, Storage.CurrentScheduledActivity.ScheduledActivityId));
                            Storage.CurrentScheduledActivity.State = ActivityState.aperta;

                            if ((Storage.CurrentScheduledActivity != null) && (Storage.CurrentRunningActivityAdditionalInformation != null))
                            {
                                Android.Widget.Toast.MakeText(this.ApplicationContext, "Activity created!", ToastLength.Short).Show();
                                // Runs once Storage holds the new record. Change detection then
                                // compares the form with that record, and mainly the pending
                                // attachments are still uploaded.
                                await SaveActivityNewChanges(true);
                                Finish();
                            }
                        }
                    };
                    Button ButtonNo = new Button(ApplicationContext);
                    ButtonNo.Text = "NO";
                    // NO has no handler, so that answer changes nothing.
                    UAlertDialog AlertDialog = new UAlertDialog(this, "Do you want CREATE the activity?", ButtonYes, ButtonNo);
                }

                return true;
            }


            // Without confirmation, the repository is awaited directly, without UILockManager, so
            // no busy dialog is shown for these calls.
            if (Storage.CurrentScheduledActivity == null)
            {
                ScheduledActivity schedActivity = await RepoManager.ScheduledActivityRepository.CreateNewScheduledActivity(_EditTitle.GetBody(),
                SelectedCategoryRide(), GetSelectedUrgencyCode(_Priority),
                    GetSelectedActivityType(_Type), null, null,
                    _MyNotes.GetBody(), _SelectTime.GetTime());
                Storage.CurrentScheduledActivity = schedActivity;

                if (Storage.CurrentScheduledActivity != null)
                {
                    RunningActivityAdditionalInformation rBAAI = await RepoManager.ScheduledActivityRepository.GetRunningActivityAdditionalInformation(Storage.CurrentScheduledActivity.ActivityPartecipation);
                    Storage.CurrentRunningActivityAdditionalInformation = rBAAI;

                    await RepoManager.ScheduledActivityRepository.SetSchedActivityStatus(ActivityState.aperta, Storage.CurrentScheduledActivity.State, Storage.CurrentScheduledActivity.ScheduledActivityId);
                    Storage.CurrentScheduledActivity.State = ActivityState.aperta;
                }
            }
            else
            {
                // An existing record is updated in place, and the current activity and running
                // information are reloaded afterwards.
                await SaveActivityNewChanges(true);
            }
            
            return true;
        }

        /// <summary>
        /// Returns the editable title in create mode, otherwise the read-only title cell. This
        /// relies on _EditTitle being null outside create mode.
        /// </summary>
        private string GetActivityTitle()
        {
            string ActivityTitle;
            if(_EditTitle != null)
            {
                ActivityTitle = _EditTitle.GetBody();
            }
            else
            {
                ActivityTitle = _ViewTitle.GetBody(0, 0);
            }

            return ActivityTitle;
        }

        /// <summary>
        /// Builds the subject from one of three sources, depending on how the page was opened. From
        /// MenuActivity it is the first category/ride selected in Storage, or null if none is
        /// selected. With a RideId it is built from PlcAlarmRide. Otherwise it comes from the
        /// stored activity, and a category there overrides a ride. The result is null when no
        /// source gives a value, and callers use that as "not filled in".
        /// </summary>
        private CategoryRide SelectedCategoryRide()
        {
            CategoryRide currentCRs = null;

            if (Intent.GetStringExtra("PreviousPage").CompareTo("MenuActivity") == 0)
            {
                //Category/Ride
                List<CategoryRide> currentCrsList = Storage.GetSelectedCategoryRide();
                // The list can be empty when nothing has been picked yet, which leaves the result
                // null.
                if (currentCrsList.Count != 0)
                {
                    currentCRs = currentCrsList[0];
                }
            }
            else if (Intent.GetIntExtra("RideId", -1) != -1)
            {
                if (PlcAlarmRide != null)
                {
                    // Built from PlcAlarmRide, which is null if the lookup in OnCreate returned
                    // nothing. The subject is then null.
                    currentCRs = new CategoryRide();
                    currentCRs.CategoryRideDescription = PlcAlarmRide.Description;
                    currentCRs.CategoryRideID = PlcAlarmRide.RideId;
                    currentCRs.Type = CategoryRide.CategoryType.Ride;
                }
            }
            else
            {
                if (Storage.CurrentScheduledActivity != null && Storage.CurrentScheduledActivity.Activity.Ride != null)
                {
                    currentCRs = new CategoryRide();
                    currentCRs.CategoryRideDescription = Storage.CurrentScheduledActivity.Activity.Ride.Name;
                    currentCRs.CategoryRideID = Storage.CurrentScheduledActivity.Activity.Ride.RideId;
                    currentCRs.Type = CategoryRide.CategoryType.Ride;
                }
                if (Storage.CurrentScheduledActivity != null && Storage.CurrentScheduledActivity.Activity.Category != null)
                {
                    currentCRs = new CategoryRide();
                    currentCRs.CategoryRideDescription = Storage.CurrentScheduledActivity.Activity.Category.Description;
                    currentCRs.CategoryRideID = Storage.CurrentScheduledActivity.Activity.Category.CategoryId;
                    currentCRs.Type = CategoryRide.CategoryType.Ride;
                }                
            }

            return currentCRs;
        }

        /// <summary>
        /// Maps the checked priority box to an urgency code: High 3, Medium 2, Low 1. It returns
        /// null when no box is checked. The boxes are tested in order, so the first checked one
        /// decides.
        /// </summary>
        private UrgencyCode GetSelectedUrgencyCode(UGen_TableCheckBox _Priority)
        {
            UrgencyCode urgencyCode = null;

            if ((_Priority.GetChechBox(0, 0).Value == false) && (_Priority.GetChechBox(0, 1).Value == false) && (_Priority.GetChechBox(0, 2).Value == false))
            {
                return urgencyCode;
            }

            if (_Priority.GetChechBox(0, 0).Value == true)
            {
                urgencyCode = new UrgencyCode();
                urgencyCode.UrgencyCodeId = 3;
            }
            else if (_Priority.GetChechBox(0, 1).Value == true)
            {
                urgencyCode = new UrgencyCode();
                urgencyCode.UrgencyCodeId = 2;
            }
            else if (_Priority.GetChechBox(0, 2).Value == true)
            {
                urgencyCode = new UrgencyCode();
                urgencyCode.UrgencyCodeId = 1;
            }
            
            return urgencyCode;
        }

        /// <summary>
        /// Picks the type from how the page was opened, not from the checkbox state passed in.
        /// Create mode gives id 4, a RideId gives id 2, and otherwise the stored activity's type is
        /// returned, or null when there is no record.
        /// </summary>
        private ActivityType GetSelectedActivityType(UGen_TableCheckBox _Type)
        {
            ActivityType activityType = null;

            if(CreateNewActivity == true)
            {
                activityType = new ActivityType();
                activityType.ActivityTypeId = 4;
            }
            else
            {
                if(Intent.GetIntExtra("RideId", -1) != -1)
                {
                    activityType = new ActivityType();
                    activityType.ActivityTypeId = 2;
                }
                else
                {
                    if (Storage.CurrentScheduledActivity != null)
                        activityType = Storage.CurrentScheduledActivity.Activity.ActivityType;
                }
            }

            return activityType;
        }

        /// <summary>
        /// Reads a two-box pair: the first box checked gives false, the second gives true, and
        /// neither gives null.
        /// </summary>
        private bool? SpecialToolNeeded(UGen_TableCheckBox _SpecialTools)
        {
            bool? result = _SpecialTools.GetChechBox(0, 0);
            if (result.Value == true)
            {
                return false;
            }

            result = _SpecialTools.GetChechBox(0, 1);
            if (result.Value == true)
            {
                return true;
            }

            return null;
        }

        /// <summary>
        /// Same mapping as SpecialToolNeeded, applied to a spare-parts pair: first box false,
        /// second true, neither null.
        /// </summary>
        private bool? SparePartsNeeded(UGen_TableCheckBox _SpareParts)
        {
            bool? result = _SpareParts.GetChechBox(0, 0);
            if (result.Value == true)
            {
                return false;
            }

            result = _SpareParts.GetChechBox(0, 1);
            if (result.Value == true)
            {
                return true;
            }

            return null;
        }

        /// <summary>
        /// Gate for FINISH. Title, subject, priority and type must be set, the notes non-empty, and
        /// the picked time not 00:00. Example: 0:15 passes, 0:00 fails. It reads the picker
        /// directly, not _StartDateTime.
        /// </summary>
        private bool CheckAllFieldsArePopulated()
        {
            string ActivityTitle = GetActivityTitle();
            return (ActivityTitle != null && ActivityTitle != string.Empty) && (SelectedCategoryRide() != null) && (GetSelectedUrgencyCode(_Priority) != null) && (GetSelectedActivityType(_Type) != null) && (_MyNotes.GetBody() != string.Empty) && (_SelectTime.GetTime().Hour != 0 || _SelectTime.GetTime().Minute != 0);
        }

        private bool CheckObligatoryFieldsArePopulated()
        {
            // Gate for PAUSE and CREATE. Only the title, priority and subject are required.
            return (GetActivityTitle() != string.Empty) && (GetSelectedUrgencyCode(_Priority) != null) && (SelectedCategoryRide() != null);
        }

        /// <summary>
        /// Sets each ref flag to true when its part of the form differs from what is stored. It
        /// never resets a flag, so callers start every flag at false. With a stored record, fields
        /// are compared to it. Without one, any non-empty or non-default field counts as a change.
        /// Pending attachment lists count in both cases.
        /// </summary>
        private void IsThereAnyModificationNotSaved(ref bool NewActivityTitleModified, ref bool NewActivityCategoryModified, ref bool NewActivityPriorityModified, ref bool NewActivityTypeModified, ref bool NewActivityMyNotesModified, ref bool NewActivityTimeSpentModified, ref bool NewActivityAttachmentImagesModified, ref bool NewActivityAttachmentVideosModified, ref bool NewActivityAttachmentAudiosModified, ref bool NewActivityAttachmentFilesModified)
        {
            if ((Storage.CurrentScheduledActivity != null) && (Storage.CurrentScheduledActivity.Activity != null))
            {
                //Title
                if ((CreateNewActivity == true) && ((Storage.CurrentScheduledActivity.Activity.ShortDescr != null) && (Storage.CurrentScheduledActivity.Activity.ShortDescr.CompareTo(_EditTitle.GetBody()) != 0)))
                {
                    NewActivityTitleModified = true;
                }

                //Category/Ride
                if ((Storage.CurrentScheduledActivity.Activity.Ride != null) && (Storage.CurrentScheduledActivity.Activity.Ride.RideId != SelectedCategoryRide().CategoryRideID))
                {
                    NewActivityCategoryModified = true;
                }
                else if((Storage.CurrentScheduledActivity.Activity.Category != null) && (Storage.CurrentScheduledActivity.Activity.Category.CategoryId != SelectedCategoryRide().CategoryRideID))
                {
                    NewActivityCategoryModified = true;
                }
                

                //Priority
                UrgencyCode selectedUrgencyCode = GetSelectedUrgencyCode(_Priority);
                // A priority counts as changed only if a box is checked and it differs from the
                // stored code, or nothing was stored.
                if ((selectedUrgencyCode != null) && ((Storage.CurrentScheduledActivity.Activity.UrgencyCode == null) || (Storage.CurrentScheduledActivity.Activity.UrgencyCode.UrgencyCodeId != selectedUrgencyCode.UrgencyCodeId)))
                {
                    NewActivityPriorityModified = true;
                }

                //Type
                if (Storage.CurrentScheduledActivity.Activity.ActivityType.ActivityTypeId != GetSelectedActivityType(_Type).ActivityTypeId)
                {
                    NewActivityTypeModified = true;
                }


                // MyNotes e Time Spent
                if (Storage.CurrentRunningActivityAdditionalInformation != null)
                {
                    // Only the first stored note is compared with the form text, and only when
                    // that note exists and is not null.
                    if ((Storage.CurrentRunningActivityAdditionalInformation != null) && (Storage.CurrentRunningActivityAdditionalInformation.MyActivityNotes.Count > 0) 
                        && (Storage.CurrentRunningActivityAdditionalInformation.MyActivityNotes[0] != null) && (Storage.CurrentRunningActivityAdditionalInformation.MyActivityNotes[0].CompareTo(_MyNotes.GetBody()) != 0))
                    {
                        NewActivityMyNotesModified = true;
                    }

                    // Time spent is compared by hour and minute against _StartDateTime, the value
                    // loaded in OnCreate.
                    if ((Storage.CurrentRunningActivityAdditionalInformation.TimeSpent.Hour != _StartDateTime.Hour) || (Storage.CurrentRunningActivityAdditionalInformation.TimeSpent.Minute != _StartDateTime.Minute))
                    {
                        NewActivityTimeSpentModified = true;
                    }
                }
            }
            else
            {
                // Without a stored record, non-empty notes and a time other than 00:00 are the
                // baseline for a change, like the other fields.
                if ((CreateNewActivity == true) && (_EditTitle.GetBody() != string.Empty))
                {
                    NewActivityTitleModified = true;
                }
                if (SelectedCategoryRide() != null)
                {
                    NewActivityCategoryModified = true;
                }
                if (GetSelectedUrgencyCode(_Priority) != null)
                {
                    NewActivityPriorityModified = true;
                }
                if (_MyNotes.GetBody() != string.Empty)
                {
                    NewActivityMyNotesModified = true;
                }
                if ((_StartDateTime.Hour != 0) || (_StartDateTime.Minute != 0))
                {
                    NewActivityTimeSpentModified = true;
                }
            }

            // Any path in a pending list counts as a change, with or without a stored record.
            if (_AttachmentImages.Count != 0)
            {
                NewActivityAttachmentImagesModified = true;
            }
            if (_AttachmentVideos.Count != 0)
            {
                NewActivityAttachmentVideosModified = true;
            }
            if (_AttachmentAudios.Count != 0)
            {
                NewActivityAttachmentAudiosModified = true;
            }
            if (_AttachmentFiles.Count != 0)
            {
                NewActivityAttachmentFilesModified = true;
            }
        }

        /// <summary>
        /// Writes the detected changes to Storage.CurrentScheduledActivity, which must be set. The
        /// order is: participation first when anything changed, then core fields, then notes and
        /// time, then uploads of the pending attachments. Each list is cleared after upload so a
        /// later save does not send it again. When asked to reload, it refetches the record or the
        /// running information if that part was changed, so Storage matches what was written.
        /// </summary>
        private async Task<bool> SaveActivityNewChanges(bool ReloadCurrentRunningActivityAdditionalInformation)
        {
            bool NewActivityTitleModified = false;
            bool NewActivityPriorityModified = false;
            bool NewActivityCategoryModified = false;
            bool NewActivityTypeModified = false;
            bool NewActivityMyNotesModified = false;
            bool NewActivityTimeSpentModified = false;           
            bool NewActivityAttachmentImagesModified = false;
            bool NewActivityAttachmentVideosModified = false;
            bool NewActivityAttachmentAudiesModified = false;
            bool NewActivityAttachmentFilesModified = false;
            
            IsThereAnyModificationNotSaved(ref NewActivityTitleModified, ref NewActivityCategoryModified, ref NewActivityPriorityModified, ref NewActivityTypeModified, ref NewActivityMyNotesModified, ref NewActivityTimeSpentModified, ref NewActivityAttachmentImagesModified, ref NewActivityAttachmentVideosModified, ref NewActivityAttachmentAudiesModified, ref NewActivityAttachmentFilesModified);            

            if (NewActivityTitleModified || NewActivityPriorityModified || NewActivityCategoryModified || NewActivityTypeModified || NewActivityMyNotesModified || NewActivityTimeSpentModified || NewActivityAttachmentImagesModified || NewActivityAttachmentVideosModified || NewActivityAttachmentAudiesModified || NewActivityAttachmentFilesModified)
            {                
                // Participation is recorded before any detail write, and whenever any change was
                // found.
                await UILockManager.Execute(RepoManager.ScheduledActivityRepository.SetSchedActivityPartecipation(Storage.CurrentScheduledActivity.ScheduledActivityId));                                
            }

            // Title, priority and subject are written together in one call. A type change alone
            // does not trigger it, and the title counts only when it is editable.
            if ((NewActivityTitleModified && _EditTitle != null) || NewActivityPriorityModified || NewActivityCategoryModified)
            {                
                await UILockManager.Execute(RepoManager.ScheduledActivityRepository.ModifyScheduledActivity(Storage.CurrentScheduledActivity.ScheduledActivityId, SelectedCategoryRide(), GetActivityTitle(), GetSelectedUrgencyCode(_Priority), GetSelectedActivityType(_Type), null, null));
            }

            if (NewActivityMyNotesModified || NewActivityTimeSpentModified)
            {
                // Time spent is sent as separate hour and minute. Example: 01:30 is sent as 1 and
                // 30.
                await UILockManager.Execute(RepoManager.ScheduledActivityRepository.SetSchedActivityPartecipationDetail(Storage.CurrentScheduledActivity.ScheduledActivityId, _StartDateTime.Hour, _StartDateTime.Minute, _MyNotes.GetBody()));
            }

            if (NewActivityAttachmentImagesModified == true)
            {
                // Each path starts its own upload service request with content id 4 for images.
                // The call does not wait for the upload to finish.
                for(int i = 0; i < _AttachmentImages.Count; i++)
                {
                    StartAttachmentUploading(_AttachmentImages[i], Storage.CurrentScheduledActivity.ScheduledActivityId, 4);
                }
                _AttachmentImages.Clear();
            }
            if (NewActivityAttachmentVideosModified == true)
            {
                for (int i = 0; i < _AttachmentVideos.Count; i++)
                {
                    StartAttachmentUploading(_AttachmentVideos[i], Storage.CurrentScheduledActivity.ScheduledActivityId, 5);
                }
                _AttachmentVideos.Clear();
            }
            // Voice messages are uploaded as content id 7 and files as id 6, matching the ids
            // counted in OpenScheduledActivity.
            if (NewActivityAttachmentAudiesModified == true)
            {
                for (int i = 0; i < _AttachmentAudios.Count; i++)
                {
                    StartAttachmentUploading(_AttachmentAudios[i], Storage.CurrentScheduledActivity.ScheduledActivityId, 7);
                }
                _AttachmentAudios.Clear();
            }
            if (NewActivityAttachmentFilesModified == true)
            {
                for (int i = 0; i < _AttachmentFiles.Count; i++)
                {
                    StartAttachmentUploading(_AttachmentFiles[i], Storage.CurrentScheduledActivity.ScheduledActivityId, 6);
                }
                _AttachmentFiles.Clear();
            }
                        
            // A title, priority, subject or type change reloads the whole scheduled activity.
            if (ReloadCurrentRunningActivityAdditionalInformation && (NewActivityTitleModified || NewActivityPriorityModified || NewActivityCategoryModified || NewActivityTypeModified))
            {             
                Storage.CurrentScheduledActivity = await UILockManager.Execute<ScheduledActivity>(RepoManager.ScheduledActivityRepository.GetScheduledActivity(Storage.CurrentScheduledActivity.ScheduledActivityId));
            }

            // A notes or time change reloads only the running information.
            if (ReloadCurrentRunningActivityAdditionalInformation && (NewActivityMyNotesModified || NewActivityTimeSpentModified))
            {
                RunningActivityAdditionalInformation rBAAI = await UILockManager.Execute<RunningActivityAdditionalInformation>(RepoManager.ScheduledActivityRepository.GetRunningActivityAdditionalInformation(Storage.CurrentScheduledActivity.ActivityPartecipation));
                Storage.CurrentRunningActivityAdditionalInformation = rBAAI;
            }

            return true;
        }

        /// <summary>
        /// Moves a file into a subfolder of the attachment cache, keeping its name, and creates the
        /// folder if needed. Example: "/sdcard/a.jpg" with folder "x" ends up at
        /// FileAttachmentCachePATH + "x" + "/a.jpg".
        /// </summary>
        private void MoveFile(string sourceFile, string destFolderFile)
        {
            if (destFolderFile != null)
            {
                destFolderFile = RRConstants.FileAttachmentCachePATH + destFolderFile;
            }
            if (!System.IO.Directory.Exists(destFolderFile))
            {
                System.IO.Directory.CreateDirectory(destFolderFile);
            }

            System.IO.File.Move(sourceFile, System.IO.Path.Combine(destFolderFile, sourceFile.Split('/').Last()));
        }

        private delegate Task<bool> DelegateFunction(bool saveActivityExecuteChanges);
        /// <summary>
        /// Asks before leaving when there are unsaved changes, then runs Function. YES writes the
        /// changes in the same order as the awaited overload. NO deletes the pending local files
        /// and clears the lists. With no changes, Function runs at once. When FunctionParameter is
        /// null, Function gets true after YES or NO and false when nothing changed, which for
        /// OnBack decides the refresh flag. Otherwise the swipe direction is passed through.
        /// </summary>
        private void SaveActivityNewChanges(Func<bool, Task<bool>> Function, bool? FunctionParameter)
        {
            bool NewActivityTitleModified = false;
            bool NewActivityPriorityModified = false;
            bool NewActivityCategoryModified = false;
            bool NewActivityTypeModified = false;
            bool NewActivityMyNotesModified = false;
            bool NewActivityTimeSpentModified = false;
            bool NewActivityAttachmentImagesModified = false;
            bool NewActivityAttachmentVideosModified = false;
            bool NewActivityAttachmentAudiesModified = false;
            bool NewActivityAttachmentFilesModified = false;

            // The flags are computed once, before the dialog, and the YES handler captures them.
            // Edits made while the dialog is open are not picked up.
            IsThereAnyModificationNotSaved(ref NewActivityTitleModified, ref NewActivityCategoryModified, ref NewActivityPriorityModified, ref NewActivityTypeModified, ref NewActivityMyNotesModified, ref NewActivityTimeSpentModified, ref NewActivityAttachmentImagesModified, ref NewActivityAttachmentVideosModified, ref NewActivityAttachmentAudiesModified, ref NewActivityAttachmentFilesModified);

            if (NewActivityTitleModified || NewActivityCategoryModified || NewActivityPriorityModified || NewActivityTypeModified || NewActivityMyNotesModified || NewActivityTimeSpentModified || NewActivityAttachmentImagesModified || NewActivityAttachmentVideosModified || NewActivityAttachmentAudiesModified || NewActivityAttachmentFilesModified)
            {
                Button ButtonYes = new Button(this);
                ButtonYes.Text = "YES";
                ButtonYes.Click += async delegate (object s2, EventArgs arg2)
                {                    
                    if (NewActivityTitleModified || NewActivityCategoryModified || NewActivityPriorityModified || NewActivityTypeModified || NewActivityMyNotesModified || NewActivityTimeSpentModified || NewActivityAttachmentImagesModified || NewActivityAttachmentVideosModified || NewActivityAttachmentAudiesModified || NewActivityAttachmentFilesModified)
                    {                                            
                        await UILockManager.Execute(RepoManager.ScheduledActivityRepository.SetSchedActivityPartecipation(Storage.CurrentScheduledActivity.ScheduledActivityId));
                    }

                    if ((NewActivityTitleModified && _EditTitle != null) || NewActivityPriorityModified || NewActivityCategoryModified)
                    {                                          
                        await UILockManager.Execute(RepoManager.ScheduledActivityRepository.ModifyScheduledActivity(Storage.CurrentScheduledActivity.ScheduledActivityId, SelectedCategoryRide(), GetActivityTitle(), GetSelectedUrgencyCode(_Priority), GetSelectedActivityType(_Type), null, null));
                    }

                    if (NewActivityMyNotesModified || NewActivityTimeSpentModified)
                    {
                        await UILockManager.Execute(RepoManager.ScheduledActivityRepository.SetSchedActivityPartecipationDetail(Storage.CurrentScheduledActivity.ScheduledActivityId, _StartDateTime.Hour, _StartDateTime.Minute, _MyNotes.GetBody()));
                    }

                    if (NewActivityAttachmentImagesModified == true)
                    {
                        for (int i = 0; i < _AttachmentImages.Count; i++)
                        {
                            StartAttachmentUploading(_AttachmentImages[i], Storage.CurrentScheduledActivity.ScheduledActivityId, 4);
                        }
                        _AttachmentImages.Clear();
                    }
                    if (NewActivityAttachmentVideosModified == true)
                    {
                        for (int i = 0; i < _AttachmentVideos.Count; i++)
                        {
                            StartAttachmentUploading(_AttachmentVideos[i], Storage.CurrentScheduledActivity.ScheduledActivityId, 5);
                        }
                        _AttachmentVideos.Clear();
                    }
                    if (NewActivityAttachmentAudiesModified == true)
                    {
                        for (int i = 0; i < _AttachmentAudios.Count; i++)
                        {
                            StartAttachmentUploading(_AttachmentAudios[i], Storage.CurrentScheduledActivity.ScheduledActivityId, 7);
                        }
                        _AttachmentAudios.Clear();
                    }
                    if (NewActivityAttachmentFilesModified == true)
                    {
                        for (int i = 0; i < _AttachmentFiles.Count; i++)
                        {
                            StartAttachmentUploading(_AttachmentFiles[i], Storage.CurrentScheduledActivity.ScheduledActivityId, 6);
                        }
                        _AttachmentFiles.Clear();
                    }

                    // With OnBack, passing true marks the scheduled-activity list as changed. With
                    // a swipe, the given direction goes to OpenScheduledActivity.
                    if (FunctionParameter == null)
                    {
                        await Function(true);
                    }
                    else
                    {
                        await Function((bool)FunctionParameter);
                    }                    
                };
                Button ButtonNo = new Button(this);
                ButtonNo.Text = "NO";
                ButtonNo.Click += delegate (object s2, EventArgs arg2)
                {
                    string prefix = "file:/";
                    if (_AttachmentImages != null)
                    {
                        foreach (string ai in _AttachmentImages)
                        {
                            string uri = Android.Net.Uri.Parse(ai).ToString();
                            if (uri.StartsWith(prefix))
                            {
                                Java.IO.File fileToRemove = new Java.IO.File(uri.Substring(prefix.Length, uri.Length - prefix.Length));
                                fileToRemove.Delete();
                            }
                        }
                        _AttachmentImages.Clear();
                    }
                    if (_AttachmentVideos != null)
                    {
                        foreach (string ai in _AttachmentVideos)
                        {
                            string uri = Android.Net.Uri.Parse(ai).ToString();
                            if (uri.StartsWith(prefix))
                            {
                                Java.IO.File fileToRemove = new Java.IO.File(uri.Substring(prefix.Length, uri.Length - prefix.Length));
                                fileToRemove.Delete();
                            }
                        }
                        _AttachmentVideos.Clear();
                    }
                    if (_AttachmentAudios != null)
                    {
                        foreach (string ai in _AttachmentAudios)
                        {
                            string uri = Android.Net.Uri.Parse(ai).ToString();
                            if (uri.StartsWith(prefix))
                            {
                                Java.IO.File fileToRemove = new Java.IO.File(uri.Substring(prefix.Length, uri.Length - prefix.Length));
                                fileToRemove.Delete();
                            }
                        }
                        _AttachmentAudios.Clear();
                    }
                    if (_AttachmentFiles != null)
                    {
                        foreach (string ai in _AttachmentFiles)
                        {
                            string uri = Android.Net.Uri.Parse(ai).ToString();
                            if (uri.StartsWith(prefix))
                            {
                                Java.IO.File fileToRemove = new Java.IO.File(uri.Substring(prefix.Length, uri.Length - prefix.Length));
                                fileToRemove.Delete();
                            }
                        }
                        _AttachmentFiles.Clear();
                    }

                    if (FunctionParameter == null)
                    {
                        // In the NO branch, Function is started without being awaited.
                        Function(true);
                    }
                    else
                    {
                        Function((bool)FunctionParameter);
                    }
                };
                Button ButtonCancel = new Button(this);
                ButtonCancel.Text = "CANCEL";


                // CANCEL has no handler attached here, so that answer runs neither the save nor
                // Function.
                UAlertDialog AlDialog = new UAlertDialog(this, Resource.Drawable.IMAlarm, "Changed data", "Do you want to save changes?", ButtonYes, ButtonNo, ButtonCancel);
            }
            else
            {
                // No changes: OnBack gets false, so the list is not flagged for refresh.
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

        #region 5__ADDING ATTACHMENT
        public void StartAttachmentUploading(string _AttachmentFiles, int scheduledActId, int ContentType)
        {

            string[] splittedPath = _AttachmentFiles.Split('/');
            
            Intent i = new Intent(this, typeof(Briteria.UserInterface.Resources.Services.DBSyncService));
            
            if (_AttachmentFiles.Contains("file://"))
            {
                
                i.PutExtra("FilePath", _AttachmentFiles.Remove(0,"file://".Length));
            }else
                i.PutExtra("FilePath", _AttachmentFiles);

            i.PutExtra("ScheduledActivityId", scheduledActId);
            i.PutExtra("ContentId", ContentType);
            // The action type tells the shared sync service that this request is an attachment
            // upload.
            i.PutExtra("BackGroundActionType", "UploadAtt");
            i.PutExtra("FileName", splittedPath[splittedPath.Length - 1]);
            StartService(i);
        }
        #endregion

        /// <summary>
        /// Only an Ok result updates the form, and the first matching extra decides which field.
        /// Returned notes come first, then a subject selection, then attachment lists from
        /// ActivityAttachments. An Ok result that has neither notes nor a subject must carry
        /// ReturnedPage. After that, any returned data picks the slide animation from its
        /// Translation extra, and a "MainMenu" PreviousPage passes the back navigation on.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (resultCode == Result.Ok)
            {
                if (data.GetStringExtra("EditTextPage_AddNotes") != null)
                {
                    // The hint text is lower-case here, unlike the one set in OnCreate.
                    _MyNotes.Set("ADD NOTES:", "write some notes", data.GetStringExtra("EditTextPage_AddNotes"));
                }
                else if (data.GetIntegerArrayListExtra("ListPositionSelectSubject") != null)
                {
                    _SelectSubjects.Clear();
                    // The earlier positions are replaced by the returned positions.
                    _SelectSubjects = data.GetIntegerArrayListExtra("ListPositionSelectSubject").ToList();
                    List<string> subjects = data.GetStringArrayListExtra("ListSelectSubjects").ToList();
                    string selectedSubject = null;
                    if (subjects.Count > 0)
                    {
                        // The picker allows one selection at most, so only the first name is
                        // shown. An empty result shows null and clears the row.
                        selectedSubject = subjects[0];
                    }
                    _SelectSubject.SetBody(selectedSubject, null);
                }
                else if (data.GetStringExtra("ReturnedPage").CompareTo("ActivityAttachments") == 0)
                {
                    if (data.GetStringArrayListExtra("LocalImagesAttachments") != null)
                    {
                        if (_AttachmentImages != null)
                        {
                            _AttachmentImages.Clear();
                        }
                        // The returned list replaces the pending one completely, because the
                        // current pending list was handed to ActivityAttachments as
                        // UnsavedAttachments. The label shows stored plus pending. Example: 2
                        // stored and 3 pending shows a blue "5".
                        _AttachmentImages = data.GetStringArrayListExtra("LocalImagesAttachments").ToList();
                        if (_AttachmentImages != null && _AttachmentImages.Count > 0)
                        {
                            _ActivityAddAttachments.SetImageNumber(0, 0, (_ImagesNumber + _AttachmentImages.Count).ToString(), Resource.Color.blue);
                        }
                        else
                        {
                            // For images, an empty list resets the label to an orange "+". The
                            // other types keep their previous label when their list comes back
                            // empty.
                            _ActivityAddAttachments.SetImageNumber(0, 0, "+", Resource.Color.orange);
                        }
                    }
                    if (data.GetStringArrayListExtra("LocalVideosAttachments") != null)
                    {
                        if (_AttachmentVideos != null)
                        {
                            _AttachmentVideos.Clear();
                        }
                        _AttachmentVideos = data.GetStringArrayListExtra("LocalVideosAttachments").ToList();
                        if (_AttachmentVideos != null && _AttachmentVideos.Count > 0)
                        {
                            _ActivityAddAttachments.SetImageNumber(0, 1, (_VideosNumber + _AttachmentVideos.Count).ToString(), Resource.Color.blue);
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
                            _ActivityAddAttachments.SetImageNumber(0, 2, (_AudiosNumber + _AttachmentAudios.Count).ToString(), Resource.Color.blue);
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
                            _ActivityAddAttachments.SetImageNumber(0, 3, (_FilesNumber + _AttachmentFiles.Count).ToString(), Resource.Color.blue);
                        }
                    }
                }
            }

            // Runs for every result, including Canceled ones, so child pages that go back should
            // also set Translation.
            if (data != null)
            {
                if(data.GetStringExtra("Translation").CompareTo("TopToBottom") == 0)
                {
                    OverridePendingTransition(Resource.Animation.TopIn, Resource.Animation.TopOut);
                }
                else if (data.GetStringExtra("Translation").CompareTo("LeftToRight") == 0)
                {
                    OverridePendingTransition(Resource.Animation.LeftIn, Resource.Animation.RightOut);
                }

                // When a child page was sent back to MainMenu, this page also goes back with
                // "MainMenu", so each page in between closes in turn.
                if(data.GetStringExtra("PreviousPage") == "MainMenu")
                {
                    OnBack("MainMenu");
                }
            }
        }

        /// <summary>
        /// Takes over the Back key. When a stored scheduled activity with an id exists, the save
        /// prompt runs first and then OnBack. Otherwise the page just finishes. Back is always
        /// reported as handled, and other keys go to the base class.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)  
            {
                if (Storage.CurrentScheduledActivity != null && Storage.CurrentScheduledActivity.ScheduledActivityId != null)
                {
                    SaveActivityNewChanges(OnBack, null);
                }
                else
                {
                    Finish();
                }
            }
            else
            {
                return base.OnKeyDown(keyCode, e);
            }
            return true;
        }

        /// <summary>
        /// Gives every touch to the swipe detector first, when one exists. A handled fling is
        /// consumed before child views see it.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            // After the default dispatch event, this calls detector.onTouchEvent() and 
            // we get a chance to process and gobble up both.
            if (_GestureDetector != null && _GestureDetector.OnTouchEvent(e))
            {
                return true;
            }

            return base.DispatchTouchEvent(e);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // If the event gets down here, onTouchEvent was not called on the gestureDetector.
            // That will happen if one of the ListViews gobbles the event (ACTION_DOWN, ACTION_MOVE, etc.)

            // Just gobble it all...you could do more here if you wanted to handle other types of events.

            return true;
        }

        /// <summary>
        /// These listener methods return fixed values. _GestureDetector is built with
        /// SwipeListener, so it does not call them.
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
        /// Reacts to UILockManager changes of IsBusy: it shows a "Retrieving" dialog while busy and
        /// hides it otherwise. A non-empty ErrorMessage is then shown as a long toast. Other
        /// property names are ignored.
        /// </summary>
        public override void Activity_OnBusy(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            Briteria.BusinessLogic.UILockManager stub = null;
            // The null stub is only used inside a lambda to get the property name by expression.
            // It is never read, so it does not matter that it is null.
            if (args.PropertyName == Common.GetPropertyName(() => stub.IsBusy))
            {
                Briteria.BusinessLogic.UILockManager lockManager = sender as Briteria.BusinessLogic.UILockManager;
                if (lockManager != null && lockManager.IsBusy)
                {
                    PresentationManager.ShowMessageDialog(this, "Busy", "Retrieving ....", false, null);
                }
                else
                {
                    PresentationManager.HideMessageDialog();
                }

                if (lockManager != null)
                {
                    string errorMessage = lockManager.ErrorMessage;
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        Android.Widget.Toast.MakeText(this, errorMessage, ToastLength.Long).Show();
                    }
                }
            }
        }
		
		/// <summary>
		/// Turns horizontal flings into moves along Storage.ScheduledActivityList. A move left
		/// opens the next item, unless this is the last one. A move right opens the previous item,
		/// unless this is the first one. Before moving it runs the save prompt with
		/// OpenScheduledActivity as the follow-up action.
		/// </summary>
		private class SwipeListener : GestureDetector.SimpleOnGestureListener
	    {
		    private ActivityNew _ActivityNew;
		
		    public SwipeListener(ActivityNew activityNew)
		    {
			    _ActivityNew = activityNew;
		    }
		
		    public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
		    {
			    // e1 is the start and e2 the end, so a positive e1 - e2 means the finger moved
			    // left. Both the distance and the speed must exceed thresholds given in dp and
			    // converted to pixels for this screen.
			    if (e1.GetX() - e2.GetX() > _ActivityNew.ConvertDpToPixels(RRConstants.DISTANCE_THRESHOLD) && System.Math.Abs(velocityX) > _ActivityNew.ConvertDpToPixels(RRConstants.VELOCITY_THRESHOLD))
			    {
                    // At the last index, for example position 4 of 5, the fling is not handled and
                    // returns false.
                    if (_ActivityNew._ScheduledActivityListPosition < Storage.ScheduledActivityList.Count - 1)
                    {
                        // false is the isPreviousScheduledActivity argument, so the position goes
                        // up by one.
                        _ActivityNew.SaveActivityNewChanges(_ActivityNew.OpenScheduledActivity, false);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
			    else if (e2.GetX() - e1.GetX() > _ActivityNew.ConvertDpToPixels(RRConstants.DISTANCE_THRESHOLD) && System.Math.Abs(velocityX) > _ActivityNew.ConvertDpToPixels(RRConstants.VELOCITY_THRESHOLD))
			    {
                    // At index 0 there is no previous item. Otherwise true is passed, so the
                    // position goes down by one.
                    if (_ActivityNew._ScheduledActivityListPosition > 0)
                    {
                        _ActivityNew.SaveActivityNewChanges(_ActivityNew.OpenScheduledActivity, true);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                return false;
		    }
	    }

        #region Event

        /// <summary>
        /// Opens SelectSubject for a single category/ride choice. The category/ride list is fetched
        /// once and kept in Storage. Its indented descriptions are passed along with the current
        /// selection positions. If no list is available, the picker is not opened.
        /// </summary>
        private async void OnSelectSubject(object o, EventArgs e)
        {
            Intent exchangeData = new Intent(this, typeof(SelectSubject));
            exchangeData.PutStringArrayListExtra("SelectSubjectPath", Intent.GetStringArrayListExtra("ActivityNewPath").ToList());           
            exchangeData.PutExtra("PreviousPage", "ActivityNew");

            
            List<string> subjects = new List<string>();
            //CategoryRides
            List<CategoryRide> crs;
            // The list is fetched only when Storage doesn't already have it. A failed fetch leaves
            // Storage unchanged.
            if (false == Storage.IsCategoryRideListPresent())
            {
                List<CategoryRide> categoryRides = await UILockManager.Execute<List<CategoryRide>>(RepoManager.CategoryRepository.GetCategoryRideList());
                if (categoryRides != null)
                {
                    Storage.SetCategoryRideList(categoryRides);
                }
            }
            crs = Storage.GetCategoryRideList();


            // A null list counts as empty, so the descriptions loop does not fail.
            foreach (CategoryRide cr in crs ?? new List<CategoryRide>())
            {
                subjects.Add(cr.CategoryRideIndentedDescription);
            }

            if (crs != null)
            {
                exchangeData.PutStringArrayListExtra("SelectSubjectSubjects", subjects);
                // Minimum and maximum both 1 makes the picker single-choice, and OnActivityResult
                // reads only the first name.
                exchangeData.PutExtra("SelectSubjectMinSelectedChecked", 1);
                exchangeData.PutExtra("SelectSubjectMaxSelectedChecked", 1);
                exchangeData.PutExtra("SelectSubjectUseAll", false);
                exchangeData.PutIntegerArrayListExtra("ListPositionSelectSubject", _SelectSubjects);

                StartActivityForResult(exchangeData, 0);

                OverridePendingTransition(Resource.Animation.RightIn, Resource.Animation.LeftOut);
            }
        }

        /// <summary>
        /// Opens the text editor for the notes with their current title, hint and body. The edited
        /// text comes back through OnActivityResult under EditTextPage_AddNotes.
        /// </summary>
        private void OnMyNotes_Click(object s, EventArgs arg)
        {
            Intent exchangeData = new Intent(this, typeof(EditTextPage));
            exchangeData.PutStringArrayListExtra("EditTextPagePath", Intent.GetStringArrayListExtra("ActivityNewPath").ToList());
            exchangeData.PutExtra("EditTextPage_Subject", "ActivityNew");
            exchangeData.PutExtra("EditTextPage_TitleTitle", _MyNotes.GetTitle());
            exchangeData.PutExtra("EditTextPage_TitleBody", string.Empty);
            exchangeData.PutExtra("EditTextPage_BodyHint", _MyNotes.GetHint());
            exchangeData.PutExtra("EditTextPage_BodyBody", _MyNotes.GetBody());
            exchangeData.PutExtra("PreviousPage", "ActivityNewPending");
            StartActivityForResult(exchangeData, 0);

            OverridePendingTransition(Resource.Animation.RightIn, Resource.Animation.LeftOut);
        }

        /// <summary>
        /// Opens the attachment page for content id 4. It passes the stored count and the current
        /// pending paths, so the page can show both and return the full pending list.
        /// </summary>
        private void OnImage_Click(object s, EventArgs arg)
        {
            Intent exchangeData = new Intent(this, typeof(ActivityAttachments));
            exchangeData.PutStringArrayListExtra("ActivityAttachmentsPath", Intent.GetStringArrayListExtra("ActivityNewPath").ToList());
            exchangeData.PutExtra("PreviousPage", "ActivityNew");
            exchangeData.PutExtra("AttachmentsType", 4);//Images
            exchangeData.PutExtra("AttachmentsNumber", _ImagesNumber);
            exchangeData.PutExtra("IsAttachmentFromScheduledActivity", true);
            exchangeData.PutExtra("CanAddAttachment", true);
            if (_AttachmentImages != null)
            {
                exchangeData.PutStringArrayListExtra("UnsavedAttachments", _AttachmentImages);
            }
            StartActivityForResult(exchangeData, 0);

            OverridePendingTransition(Resource.Animation.RightIn, Resource.Animation.LeftOut);
        }

        /// <summary>
        /// Same as OnImage_Click for videos, content id 5.
        /// </summary>
        private void OnVideo_Click(object s, EventArgs arg)
        {
            Intent exchangeData = new Intent(this, typeof(ActivityAttachments));
            exchangeData.PutStringArrayListExtra("ActivityAttachmentsPath", Intent.GetStringArrayListExtra("ActivityNewPath").ToList());
            exchangeData.PutExtra("PreviousPage", "ActivityNew");
            exchangeData.PutExtra("AttachmentsType", 5);//Videos
            exchangeData.PutExtra("AttachmentsNumber", _VideosNumber);
            exchangeData.PutExtra("IsAttachmentFromScheduledActivity", true);
            exchangeData.PutExtra("CanAddAttachment", true);
            if (_AttachmentVideos != null)
            {
                exchangeData.PutStringArrayListExtra("UnsavedAttachments", _AttachmentVideos);
            }
            StartActivityForResult(exchangeData, 0);

            OverridePendingTransition(Resource.Animation.RightIn, Resource.Animation.LeftOut);
        }

        /// <summary>
        /// Same as OnImage_Click for voice messages, content id 7.
        /// </summary>
        private void OnAudio_Click(object s, EventArgs arg)
        {
            Intent exchangeData = new Intent(this, typeof(ActivityAttachments));
            exchangeData.PutStringArrayListExtra("ActivityAttachmentsPath", Intent.GetStringArrayListExtra("ActivityNewPath").ToList());
            exchangeData.PutExtra("PreviousPage", "ActivityNew");
            exchangeData.PutExtra("AttachmentsType", 7);//Audios
            exchangeData.PutExtra("AttachmentsNumber", _AudiosNumber);
            exchangeData.PutExtra("IsAttachmentFromScheduledActivity", true);
            exchangeData.PutExtra("CanAddAttachment", true);
            if (_AttachmentAudios != null)
            {
                exchangeData.PutStringArrayListExtra("UnsavedAttachments", _AttachmentAudios);
            }
            StartActivityForResult(exchangeData, 0);

            OverridePendingTransition(Resource.Animation.RightIn, Resource.Animation.LeftOut);
        }

        /// <summary>
        /// Same as OnImage_Click for files, content id 6.
        /// </summary>
        private void OnFile_Click(object s, EventArgs arg)
        {
            Intent exchangeData = new Intent(this, typeof(ActivityAttachments));
            exchangeData.PutStringArrayListExtra("ActivityAttachmentsPath", Intent.GetStringArrayListExtra("ActivityNewPath").ToList());
            exchangeData.PutExtra("PreviousPage", "ActivityNew");
            exchangeData.PutExtra("AttachmentsType", 6);//Files
            exchangeData.PutExtra("AttachmentsNumber", _FilesNumber);
            exchangeData.PutExtra("IsAttachmentFromScheduledActivity", true);
            exchangeData.PutExtra("CanAddAttachment", true);
            if (_AttachmentFiles != null)
            {
                exchangeData.PutStringArrayListExtra("UnsavedAttachments", _AttachmentFiles);
            }
            StartActivityForResult(exchangeData, 0);

            OverridePendingTransition(Resource.Animation.RightIn, Resource.Animation.LeftOut);
        }
        
        
        /// <summary>
        /// FINISH requires every field. With confirmation on, YES creates the record or saves
        /// changes, sets the state to closed ("chiusa"), and leaves through the save prompt, which
        /// appears again only if something still differs. With confirmation off, it creates the
        /// record and uploads pending items, or saves, then closes and goes back. An existing
        /// activity also flags the list for refresh.
        /// </summary>
        private async void OnFinish_Click(object o, EventArgs e)
        {
            if (CheckAllFieldsArePopulated())
            {
                if (RRConstants.ConfirmOperation)
                {
                    Button ButtonYes = new Button(ApplicationContext);
                    ButtonYes.Text = "YES";
                    ButtonYes.Click+= async delegate (object s2, EventArgs arg) {
                        if (Storage.CurrentScheduledActivity == null)
                        {
                            // The first save creates the record and its notes and time together.
                            // Pending attachments are not uploaded in this confirmed branch.
                            ScheduledActivity schedActivity = await UILockManager.Execute(RepoManager.ScheduledActivityRepository.CreateNewScheduledActivity(_EditTitle.GetBody(),
                                SelectedCategoryRide(), GetSelectedUrgencyCode(_Priority),
                                GetSelectedActivityType(_Type), null, null,
                                _MyNotes.GetBody(), _SelectTime.GetTime()));
                            Storage.CurrentScheduledActivity = schedActivity;

                            if (Storage.CurrentScheduledActivity != null)
                            {
                                RunningActivityAdditionalInformation rBAAI = await UILockManager.Execute(RepoManager.ScheduledActivityRepository.GetRunningActivityAdditionalInformation(Storage.CurrentScheduledActivity.ActivityPartecipation));
                                Storage.CurrentRunningActivityAdditionalInformation = rBAAI;

                                await UILockManager.Execute(RepoManager.ScheduledActivityRepository.SetSchedActivityStatus(ActivityState.aperta, Storage.CurrentScheduledActivity.State, Storage.CurrentScheduledActivity.ScheduledActivityId));
                                Storage.CurrentScheduledActivity.State = ActivityState.aperta;
                            }
                        }

                        else
                        {
                            await SaveActivityNewChanges(true);
                        }



                        if (Storage.CurrentScheduledActivity != null)
                        {
                            // Closing is a second status change after the open one. Each call
                            // passes the state that Storage recorded last.
                            await UILockManager.Execute(RepoManager.ScheduledActivityRepository.SetSchedActivityStatus(ActivityState.chiusa, Storage.CurrentScheduledActivity.State, Storage.CurrentScheduledActivity.ScheduledActivityId));
                            Storage.CurrentScheduledActivity.State = ActivityState.chiusa;
                        }
                        if (CreateNewActivity == false)
                        {
                            Storage.ActivitiesPendingChangeScheduledActivityList = true;
                        }                        
                        // Changes are checked again against the record just written, and the page
                        // then leaves through OnBack.
                        SaveActivityNewChanges(OnBack, null);
                    };
                    Button ButtonNo = new Button(ApplicationContext);
                    ButtonNo.Text = "NO";
                    UAlertDialog AlertDialog = new UAlertDialog(this, "Do you want FINISH the activity?", ButtonYes, ButtonNo);
                }
                else
                {
                    if (Storage.CurrentScheduledActivity == null)
                    {
                        ScheduledActivity schedActivity = await UILockManager.Execute(RepoManager.ScheduledActivityRepository.CreateNewScheduledActivity(_EditTitle.GetBody(),
                            SelectedCategoryRide(), GetSelectedUrgencyCode(_Priority),
                            GetSelectedActivityType(_Type), null, null,
                            _MyNotes.GetBody(), _SelectTime.GetTime()));
                        Storage.CurrentScheduledActivity = schedActivity;

                        if (Storage.CurrentScheduledActivity != null)
                        {
                            RunningActivityAdditionalInformation rBAAI = await UILockManager.Execute(RepoManager.ScheduledActivityRepository.GetRunningActivityAdditionalInformation(Storage.CurrentScheduledActivity.ActivityPartecipation));
                            Storage.CurrentRunningActivityAdditionalInformation = rBAAI;

                            await UILockManager.Execute(RepoManager.ScheduledActivityRepository.SetSchedActivityStatus(ActivityState.aperta, Storage.CurrentScheduledActivity.State, Storage.CurrentScheduledActivity.ScheduledActivityId));
                            Storage.CurrentScheduledActivity.State = ActivityState.aperta;
                            // Right after creation, the pending attachments are uploaded against
                            // the new id.
                            await SaveActivityNewChanges(true);
                        }
                    }
                    else
                    {                        
                        await SaveActivityNewChanges(true);
                    }

                    if (Storage.CurrentScheduledActivity != null)
                    {
                        await UILockManager.Execute(RepoManager.ScheduledActivityRepository.SetSchedActivityStatus(ActivityState.chiusa, Storage.CurrentScheduledActivity.State, Storage.CurrentScheduledActivity.ScheduledActivityId));
                        Storage.CurrentScheduledActivity.State = ActivityState.chiusa;
                    }
                    if (CreateNewActivity == false)
                    {                   
                        Storage.ActivitiesPendingChangeScheduledActivityList = true;
                    }

                    // Leaves with no target page, so the PreviousPage given at launch is returned.
                    OnBack(null);
                }               
            }
            else
            {
                Button ButtonOK = new Button(ApplicationContext);
                ButtonOK.Text = "OK";
                // Shown when any field checked by CheckAllFieldsArePopulated is missing.
                UAlertDialog AlertDialog = new UAlertDialog(this, Resource.Drawable.IMError, "YOU CAN'T FINISH", "All steps MUST be valorized before finish the activity!", ButtonOK);
            }
        }

        /// <summary>
        /// PAUSE needs only the required fields. It saves or creates the record like FINISH, then
        /// sets the state to paused ("pausa"). For an existing activity it also updates the list
        /// entry, counts the activity's attachments, and finishes with a result aimed at
        /// ActivityDetails. A newly created activity simply goes back.
        /// </summary>
        private async void OnPause_Click(object o, EventArgs e)
        {
            if(CheckObligatoryFieldsArePopulated())
            {
                if(RRConstants.ConfirmOperation)
                {
                    Button ButtonYes = new Button(ApplicationContext);
                    ButtonYes.Text = "YES";
                    ButtonYes.Click += async delegate (object s2, EventArgs arg)
                    {
                        if (Storage.CurrentScheduledActivity == null)
                        {
                            ScheduledActivity schedActivity = await UILockManager.Execute(RepoManager.ScheduledActivityRepository.CreateNewScheduledActivity(_EditTitle.GetBody(),
                                SelectedCategoryRide(), GetSelectedUrgencyCode(_Priority),
                                GetSelectedActivityType(_Type), null, null,
                                _MyNotes.GetBody(), _SelectTime.GetTime()));
                            Storage.CurrentScheduledActivity = schedActivity;

                            if (Storage.CurrentScheduledActivity != null)
                            {
                                RunningActivityAdditionalInformation rBAAI = await UILockManager.Execute(RepoManager.ScheduledActivityRepository.GetRunningActivityAdditionalInformation(Storage.CurrentScheduledActivity.ActivityPartecipation));
                                Storage.CurrentRunningActivityAdditionalInformation = rBAAI;

                                await UILockManager.Execute(RepoManager.ScheduledActivityRepository.SetSchedActivityStatus(ActivityState.aperta, Storage.CurrentScheduledActivity.State, Storage.CurrentScheduledActivity.ScheduledActivityId));
                                Storage.CurrentScheduledActivity.State = ActivityState.aperta;
                                await SaveActivityNewChanges(true);
                            }
                        }
                        else
                        {
                            await SaveActivityNewChanges(true);
                        }

                        if (Storage.CurrentScheduledActivity != null)
                        {
                            await UILockManager.Execute(RepoManager.ScheduledActivityRepository.SetSchedActivityStatus(ActivityState.pausa, Storage.CurrentScheduledActivity.State, Storage.CurrentScheduledActivity.ScheduledActivityId));
                            Storage.CurrentScheduledActivity.State = ActivityState.pausa;

                            if (CreateNewActivity == false)
                            {
                                // KeyValuePair cannot be changed in place, so a new pair keeps the
                                // id key and stores the paused state as an int.
                                Storage.ScheduledActivityList[_ScheduledActivityListPosition] = new KeyValuePair<int, int>(Storage.ScheduledActivityList[_ScheduledActivityListPosition].Key, (int)ActivityState.pausa);
                                
                                // The intent names ActivityDetails but is only handed back through
                                // SetResult. The page that receives the result uses its position,
                                // translation and count extras.
                                Intent changePage = new Intent(this, typeof(ActivityDetails));

                                changePage.PutExtra("TranslationForNextPage", "TopToBottom");
                                changePage.PutExtra("ScheduledActivityListPosition", _ScheduledActivityListPosition);
                                Storage.ActivitiesPendingChangeScheduledActivityList = true;

                                List<rides.protocol.Attachment> ActivityAttachmentList = new List<rides.protocol.Attachment>();
                                // Counts come from the underlying Activity's attachments, with
                                // content ids 1 to 7 as in OpenScheduledActivity.
                                ActivityAttachmentList = await UILockManager.Execute<List<rides.protocol.Attachment>>(RepoManager.ActivityAttachmentRepository.GetAttachmentListFromActivity(Storage.CurrentScheduledActivity.Activity.ActivityId));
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
                            else
                            {                            
                                OnBack(null);
                            }
                        }
                    };
                    Button ButtonNo = new Button(ApplicationContext);
                    ButtonNo.Text = "NO";
                    UAlertDialog AlertDialog = new UAlertDialog(this, "Do you want PAUSE the activity?", ButtonYes, ButtonNo);
                }
                else
                {
                    if (Storage.CurrentScheduledActivity == null)
                    {
                        ScheduledActivity schedActivity = await UILockManager.Execute(RepoManager.ScheduledActivityRepository.CreateNewScheduledActivity(_EditTitle.GetBody(),
                            SelectedCategoryRide(), GetSelectedUrgencyCode(_Priority),
                            GetSelectedActivityType(_Type), null, null,
                            _MyNotes.GetBody(), _SelectTime.GetTime()));
                        Storage.CurrentScheduledActivity = schedActivity;

                        if (Storage.CurrentScheduledActivity != null)
                        {
                            RunningActivityAdditionalInformation rBAAI = await UILockManager.Execute(RepoManager.ScheduledActivityRepository.GetRunningActivityAdditionalInformation(Storage.CurrentScheduledActivity.ActivityPartecipation));
                            Storage.CurrentRunningActivityAdditionalInformation = rBAAI;

                            await UILockManager.Execute(RepoManager.ScheduledActivityRepository.SetSchedActivityStatus(ActivityState.aperta, Storage.CurrentScheduledActivity.State, Storage.CurrentScheduledActivity.ScheduledActivityId));
                            Storage.CurrentScheduledActivity.State = ActivityState.aperta;
                            await SaveActivityNewChanges(true);
                        }
                    }
                    else
                    {
                        await SaveActivityNewChanges(true);
                    }

                    // If creation returned no record, the method returns and the page stays open
                    // with the form as entered.
                    if (Storage.CurrentScheduledActivity == null)
                    {
                        return;
                    }

                    // The pause follows the open status set during creation, or the state the
                    // existing record already had.
                    await UILockManager.Execute(RepoManager.ScheduledActivityRepository.SetSchedActivityStatus(ActivityState.pausa, Storage.CurrentScheduledActivity.State, Storage.CurrentScheduledActivity.ScheduledActivityId));
                    Storage.CurrentScheduledActivity.State = ActivityState.pausa;

                    if (CreateNewActivity == false)
                    {
                        Storage.ScheduledActivityList[_ScheduledActivityListPosition] = new KeyValuePair<int, int>(Storage.ScheduledActivityList[_ScheduledActivityListPosition].Key, (int)ActivityState.pausa);

                        Intent changePage = new Intent(this, typeof(ActivityDetails));

                        changePage.PutExtra("TranslationForNextPage", "TopToBottom");
                        changePage.PutExtra("ScheduledActivityListPosition", _ScheduledActivityListPosition);
                        Storage.ActivitiesPendingChangeScheduledActivityList = true;

                        List<rides.protocol.Attachment> ActivityAttachmentList = new List<rides.protocol.Attachment>();
                        ActivityAttachmentList = await UILockManager.Execute<List<rides.protocol.Attachment>>(RepoManager.ActivityAttachmentRepository.GetAttachmentListFromActivity(Storage.CurrentScheduledActivity.Activity.ActivityId));
                        if(ActivityAttachmentList != null)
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
                    else
                    {                        
                        OnBack(null);
                    }
                }
            }
            else
            {
                Button ButtonOK = new Button(ApplicationContext);
                ButtonOK.Text = "OK";
                // Shown when the title, priority or category/ride is missing.
                UAlertDialog AlertDialog = new UAlertDialog(this, Resource.Drawable.IMError, "YOU CAN'T PAUSE", "You MUST fill at least the Title, Priority and Category/Ride", ButtonOK);
            }
        }

        /// <summary>
        /// CREATE checks the same required fields as PAUSE, then hands off to
        /// CreateAndSaveActivityNew, which handles the confirmation setting.
        /// </summary>
        private  async void OnCreate_Click(object o, EventArgs e)
        {
            if (CheckObligatoryFieldsArePopulated())
            {
                await CreateAndSaveActivityNew();                
            }
            else
            {
                Button ButtonOK = new Button(ApplicationContext);
                ButtonOK.Text = "OK";
                // Uses the same message as PAUSE, since both check
                // CheckObligatoryFieldsArePopulated.
                UAlertDialog AlertDialog = new UAlertDialog(this, Resource.Drawable.IMError, "YOU CAN'T SAVE", "You MUST fill at least the Title, Priority and Category/Ride", ButtonOK);
            }
        }


        #endregion
    }
}
