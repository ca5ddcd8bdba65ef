/*
 * Shows the details of the scheduled activity held in Storage.CurrentScheduledActivity, and lets
 * the user open its attachments, swipe to a neighbouring scheduled activity or start executing it.
 * OnCreate builds the rows of the central layout, choosing which ones to create from the current
 * activity. OnStart then calls RefreshUI, which writes text, icons and counts into those same
 * rows, so both must test the same conditions. Attachment counts arrive as Intent extras. A swipe
 * recomputes those counts for the neighbouring entry of Storage.ScheduledActivityList, and the
 * EXECUTE flow recomputes them for the current one. Both then finish this page with
 * Result.Canceled and hand the prepared intent back as result data rather than starting a page
 * directly.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Briteria.UserInterface.UserControls;
using Briteria.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Briteria.UIEntities.Entities;
using Briteria.UIEntities.Entities.Enum;
using Briteria.DataBuffer;
using Briteria.BusinessLogic;
using Android.Graphics;
using RRConstants = Briteria.Common.RRConstants;

namespace Briteria.UserInterface.Pages
{
    using Storage = Briteria.DataBuffer.Storage;
    using Common = Briteria.DataBuffer.Common;

    /// <summary>
    /// A page built on UActivity that also implements GestureDetector.IOnGestureListener.
    /// Horizontal swipes are handled by the nested SwipeListener through _GestureDetector, while
    /// this class's own listener methods only return fixed values.
    /// </summary>
    [Activity(Label = "Activity Details", Icon = "@drawable/BriteriaLogo", Theme = "@style/Theme.NoTitle")]
    internal class ActivityDetails : UActivity, GestureDetector.IOnGestureListener
    {
        /// <summary>
        /// One-cell table rows placed in the CentralLayout container. Title, deadline, priority,
        /// category and type are always created in OnCreate.
        /// </summary>
        private UGen_TableTextView _ActivityTitle;
        private UGen_TableTextView _ActivityDeadLine;
        private UGen_TableCheckBox _ActivityPriority;
        private UGen_TableTextView _ActivityCategory;
        private UGen_TableCheckBox _ActivityType;
        /// <summary>
        /// Created only when the current activity is not inserted by an operator, otherwise left
        /// null. RefreshUI touches it only under that same condition.
        /// </summary>
        private UGen_TableCheckBox _ActivitySpecialTools;
        private UGen_TableCheckBox _ActivitySpareParts;
        /// <summary>
        /// Created only when the activity has a non-empty long description, otherwise null.
        /// </summary>
        private UGen_TableTextView _ActivityDescription;
        /// <summary>
        /// Created only for non-operator activities whose step list is not null.
        /// </summary>
        private UGen_TableTextView _ActivityListSteps;
        /// <summary>
        /// Created only for non-operator activities with a non-empty particular-attention note.
        /// </summary>
        private UGen_TableTextView _ActivityAttention;
        /// <summary>
        /// A 3-by-4 grid of icon cells with counters. Nine cells are used, filled row by row:
        /// Manuals, Doc., Drawings, Parts, Tools, Images, Videos, Audios, Files.
        /// </summary>
        private UGen_TableButtons _ActivityAttachments;
        /// <summary>
        /// Click targets handed to the attachment grid's counter cells, each opening the
        /// attachments page for one content type.
        /// </summary>
        private ImageView _ManualButton;
        private ImageView _DocumentButton;
        private ImageView _DrawingButton;
        private ImageView _SparePartButton;
        private ImageView _ToolButton;
        private ImageView _ImageButton;
        private ImageView _VideoButton;
        private ImageView _AudioButton;
        private ImageView _FileButton;
        /// <summary>
        /// Index of the shown entry in Storage.ScheduledActivityList. It is read from the Intent in
        /// OnCreate, moved by one in OpenScheduledActivity, and used by the EXECUTE flow to update
        /// the matching list entry.
        /// </summary>
        private int _ScheduledActivityListPosition;
        /// <summary>
        /// Stays null unless swipe navigation is enabled in OnCreate. DispatchTouchEvent checks for
        /// null before using it.
        /// </summary>
        private GestureDetector _GestureDetector;

        /// <summary>
        /// Open the next or the previous scheduled activity
        /// </summary>
        private async void OpenScheduledActivity(bool isPreviousScheduledActivity)
        {
            // The intent has no target class because it is not started here. It is returned as
            // result data when the page finishes.
            Intent changePage = new Intent();
            if (isPreviousScheduledActivity)
            {
                // No bounds check is made here. SwipeListener only calls this method when a
                // previous or next entry exists, so callers must keep the index inside the list.
                _ScheduledActivityListPosition--;
                // The slide direction for the next page is passed as a plain string extra.
                changePage.PutExtra("TranslationForNextPage", "LeftToRight");
            }
            else
            {
                _ScheduledActivityListPosition++;
                changePage.PutExtra("TranslationForNextPage", "RightToLeft");
            }
            // The new position is written before any lookup. If the fetched record turns out null,
            // the result still carries the position and direction.
            changePage.PutExtra("ScheduledActivityListPosition", _ScheduledActivityListPosition);

            //Recupero i dettagli della nuova attività schedulata
            rides.protocol.ScheduledActivity vScheduledActivity = await UILockManager.Execute(RepoManager.ScheduledActivityRepository.GetScheduledActivity(Storage.ScheduledActivityList[_ScheduledActivityListPosition].Key));
            // The shared current activity is replaced before finishing, so whatever page is shown
            // next reads the neighbour's data from Storage.
            Storage.CurrentScheduledActivity = vScheduledActivity;

            // With no record found, no counts or running information are added to the result.
            if (Storage.CurrentScheduledActivity != null)
            {
                // The empty list is only an initial value. One of the two branches below always
                // replaces it with the repository result, which may be null.
                List<rides.protocol.Attachment> ActivityAttachmentList = new List<rides.protocol.Attachment>();
                //Conteggio degli allegati
                if (Storage.CurrentScheduledActivity.State == rides.protocol.ActivityState.Running)  //RUNNING
                {
                    ActivityAttachmentList = await UILockManager.Execute(RepoManager.ActivityAttachmentRepository.GetAttachmentListFromScheduledActivity(Storage.CurrentScheduledActivity.ScheduledActivityId));
                }
                else
                {
                    ActivityAttachmentList = await UILockManager.Execute(RepoManager.ActivityAttachmentRepository.GetAttachmentListFromActivity(Storage.CurrentScheduledActivity.ActivityId));
                }
                // This branch is chosen by the state kept as the list pair's Value, not by the
                // State of the record just fetched. The two can differ if the list was not
                // updated.
                if (Storage.ScheduledActivityList[_ScheduledActivityListPosition].Value != (int)rides.protocol.ActivityState.Running)
                {
                    if (ActivityAttachmentList != null)
                    {
                        // Manual, drawing and document counts are sent only for entries that are
                        // not running. A running entry gets no such extras, so the next page falls
                        // back to its defaults for them.
                        changePage.PutExtra("AttachmentsManualsNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == (int)ConstContent.Manuals));
                        changePage.PutExtra("AttachmentsDrawingsNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == (int)ConstContent.Drawings));
                        changePage.PutExtra("AttachmentsDocumentsNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == (int)ConstContent.Documents));
                    }
                }
                else
                {
                    // For a running entry the extra information is loaded from the activity's
                    // participation and kept in Storage instead.
                    RunningActivityAdditionalInformation vRunningActivityAdditionalInformation = await UILockManager.Execute(RepoManager.ScheduledActivityRepository.GetRunningActivityAdditionalInformation(Storage.CurrentScheduledActivity.ActivityPartecipation));
                    Storage.CurrentRunningActivityAdditionalInformation = vRunningActivityAdditionalInformation;
                }
                // Each count filters by Content.ContentId. The Files count also includes
                // Documents, Drawings, Manuals and Tools, so one attachment can appear in two
                // extras. For example, 2 manuals and 1 file give AttachmentsManualsNumber 2 and
                // AttachmentsFilesNumber 3.
                if (ActivityAttachmentList != null)
                {
                    changePage.PutExtra("AttachmentsImagesNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == (int)ConstContent.Images));
                    changePage.PutExtra("AttachmentsVideosNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == (int)ConstContent.Videos));
                    changePage.PutExtra("AttachmentsToolsNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == (int)ConstContent.Tools));
                    changePage.PutExtra("AttachmentsFilesNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == (int)ConstContent.Files
                    || Attachments.Content.ContentId == (int)ConstContent.Documents
                    || Attachments.Content.ContentId == (int)ConstContent.Drawings
                    || Attachments.Content.ContentId == (int)ConstContent.Manuals
                    || Attachments.Content.ContentId == (int)ConstContent.Tools));
                    changePage.PutExtra("AttachmentsAudiosNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == (int)ConstContent.Audios));
                }
            }

            // Finishing with Result.Canceled delivers changePage as result data to the page that
            // started this one with StartActivityForResult.
            SetResult(Result.Canceled, changePage);
            Finish();
        }

        /// <summary>
        /// Set the first layout to put in the page
        /// </summary>
        /// <returns>Return the first layout</returns>
        protected override int TopLayoutResourceId()
        {
            return Resource.Layout.ActivityDetailsTop;
        }

        /// <summary>
        /// Closes the page, telling the caller which page to go back to and how to animate.
        /// </summary>
        public override void OnBack(string previousPage = null)
        {
            Intent changePage = new Intent();
            if (previousPage != null)
            {
                // An explicit target wins. OnActivityResult passes "MainMenu" here to unwind
                // through this page.
                changePage.PutExtra("PreviousPage", previousPage);
            }
            else
            {
                // Without a target, the PreviousPage extra received when this page was opened is
                // relayed back unchanged.
                changePage.PutExtra("PreviousPage", Intent.GetStringExtra("PreviousPage"));
            }
            // "LeftToRight" is one of the two Translation values that OnActivityResult on this
            // page also recognises.
            changePage.PutExtra("Translation", "LeftToRight");
            SetResult(Result.Canceled, changePage);
            Finish();
        }

        /// <summary>
        /// Open the relative attachment
        /// </summary>
        /// <param name="ContentType">The attachment type</param>
        private void OpenAttachment(int ContentType)
        {
            // Opens the attachments page filtered to one content type, in view-only mode. This
            // intent sends no count extra.
            Intent changePage = new Intent(this, typeof(ActivityAttachments));
            // Calling ToList on the result requires the ActivityDetailsPath extra to be present.
            // The unmodified path from the Intent is sent, not the title with the position suffix
            // built in OnCreate.
            changePage.PutStringArrayListExtra("ActivityAttachmentsPath", Intent.GetStringArrayListExtra("ActivityDetailsPath").ToList());
            changePage.PutExtra("PreviousPage", "ActivityDetails");
            changePage.PutExtra("AttachmentsType", ContentType);
            // Both flags are false here, and the image button handler sends the same values.
            changePage.PutExtra("IsAttachmentFromScheduledActivity", false);
            changePage.PutExtra("CanAddAttachment", false);
            // Request code 0. OnActivityResult does not look at the code, so every returning page
            // is handled the same way.
            StartActivityForResult(changePage, 0);   //vado a pagina allegati con visualizzazione di quelli del tipo selezionato
            OverridePendingTransition(Resource.Animation.LeftToRightSlide, Resource.Animation.CurrentPageNoTranslation);   //imposto animazione da sinistra a destra
        }

        /// <summary>
        /// Set the fields from the bundle
        /// </summary>
        /// <param name="bundle">The bundle with the parameters to set the fields</param>
        protected override async void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)Application).CurrentActivity = this;     //Registrazione activity corrente per la gestione delle eccezioni non gestite
            // The current activity is registered before base.OnCreate, so unhandled exceptions
            // raised during creation are already tied to this page.
            base.OnCreate(bundle);

            // Set content page
            SetContentView(Resource.Layout.ActivityDetailsCentral);

            // A copy of the path list. Editing its last segment below does not change the Intent
            // extra that later attachment requests read.
            List<string> _PagesPath = Intent.GetStringArrayListExtra("ActivityDetailsPath").ToList();
            Init(_PagesPath);

            // Set state of soft keyboard in this page
            Window.SetSoftInputMode(SoftInput.AdjustNothing | SoftInput.StateHidden);
            // Set rotation in this page
            RequestedOrientation = ScreenOrientation.Portrait;

            // Defaults to the first entry when the extra is missing.
            _ScheduledActivityListPosition = Intent.GetIntExtra("ScheduledActivityListPosition", 0);

            // Swiping is enabled unless the opener sets DisableOnFling, and only when the list has
            // at least two entries. With one entry there is nowhere to swipe to.
            if (!Intent.GetBooleanExtra("DisableOnFling", false) && Storage.ScheduledActivityList.Count > 1)
            {
                _GestureDetector = new GestureDetector(this, new SwipeListener(this));

                if (Storage.CurrentScheduledActivity != null)
                {
                    // Appends the one-based position and the id to the last title segment.
                    // Position 2 in a list of 5 with id 37 turns "Details" into "Details 3/5 Id:
                    // 37".
                    _PagesPath[_PagesPath.Count - 1] = _PagesPath[_PagesPath.Count - 1] + " " + (_ScheduledActivityListPosition + 1) + "/" + Storage.ScheduledActivityList.Count
                        + " Id: " + Storage.CurrentScheduledActivity.ScheduledActivityId;
                }
            }

            //Imposta titoli sopra la barra viola
            SetPageTitle(_PagesPath);

            // Inserisci nome dell'attività e data
            _ActivityTitle = new UGen_TableTextView(ApplicationContext);
            // Every row is initialised against the same CentralLayout container with a single
            // cell.
            _ActivityTitle.Init(FindViewById<LinearLayout>(Resource.Id.CentralLayout), true);
            _ActivityTitle.SetTableSize(1, 1);
            _ActivityTitle.SetTextBold(0, 0, true);
            // The separator width is three eighths of the screen width. Multiplying before
            // dividing keeps the integer result: 3 × 1080 / 8 = 405, whereas 3 / 8 would already
            // be 0 in integer arithmetic.
            _ActivityTitle.SetSeparatorSize(1, (3 * WidthScreen) / 8);

            _ActivityDeadLine = new UGen_TableTextView(ApplicationContext);
            _ActivityDeadLine.Init(FindViewById<LinearLayout>(Resource.Id.CentralLayout), true);
            _ActivityDeadLine.SetTableSize(1, 1);
            _ActivityDeadLine.SetTextBold(0, 0, true);
            _ActivityDeadLine.SetSeparatorSize(1, (3 * WidthScreen) / 8);

            _ActivityPriority = new UGen_TableCheckBox(ApplicationContext);
            _ActivityPriority.Init(FindViewById<LinearLayout>(Resource.Id.CentralLayout), true);
            _ActivityPriority.SetTableSize(1, 1);
            _ActivityPriority.SetTextBold(0, 0, true);
            _ActivityPriority.SetSeparatorSize(1, (3 * WidthScreen) / 8);

            _ActivityCategory = new UGen_TableTextView(ApplicationContext);
            _ActivityCategory.Init(FindViewById<LinearLayout>(Resource.Id.CentralLayout), true);
            _ActivityCategory.SetTableSize(1, 1);
            _ActivityCategory.SetTextBold(0, 0, true);
            _ActivityCategory.SetSeparatorSize(1, (3 * WidthScreen) / 8);

            _ActivityType = new UGen_TableCheckBox(ApplicationContext);
            _ActivityType.Init(FindViewById<LinearLayout>(Resource.Id.CentralLayout), true);
            _ActivityType.SetTableSize(1, 1);
            _ActivityType.SetTextBold(0, 0, true);
            _ActivityType.SetSeparatorSize(1, (3 * WidthScreen) / 8);

            // The test `!= true` treats every value other than true as a normal activity,
            // including null if the property is nullable. RefreshUI repeats exactly this test.
            if (Storage.CurrentScheduledActivity != null)
            {
                if (Storage.CurrentScheduledActivity.ActivityInsertByOperator != true)
                {
                    _ActivitySpecialTools = new UGen_TableCheckBox(ApplicationContext);
                    _ActivitySpecialTools.Init(FindViewById<LinearLayout>(Resource.Id.CentralLayout), true);
                    _ActivitySpecialTools.SetTableSize(1, 1);
                    _ActivitySpecialTools.SetTextBold(0, 0, true);
                    _ActivitySpecialTools.SetSeparatorSize(1, (3 * WidthScreen) / 8);

                    _ActivitySpareParts = new UGen_TableCheckBox(ApplicationContext);
                    _ActivitySpareParts.Init(FindViewById<LinearLayout>(Resource.Id.CentralLayout), true);
                    _ActivitySpareParts.SetTableSize(1, 1);
                    _ActivitySpareParts.SetTextBold(0, 0, true);
                    _ActivitySpareParts.SetSeparatorSize(1, (3 * WidthScreen) / 8);
                }
            }

            //Mostro descrizione solo se esiste
            if (Storage.CurrentScheduledActivity != null && Storage.CurrentScheduledActivity.ActivityLongDescr != null && Storage.CurrentScheduledActivity.ActivityLongDescr != string.Empty)
            {
                // The long-text rows (description, steps, attention) pass true as the third size
                // argument and use a separator of (2, 0) instead of the screen-based width.
                _ActivityDescription = new UGen_TableTextView(ApplicationContext);
                _ActivityDescription.Init(FindViewById<LinearLayout>(Resource.Id.CentralLayout), true);
                _ActivityDescription.SetTableSize(1, 1, true);
                _ActivityDescription.SetTextBold(0, 0, true);
                _ActivityDescription.SetSeparatorSize(2, 0);
            }

            if (Storage.CurrentScheduledActivity != null)
            {
                if (Storage.CurrentScheduledActivity.ActivityInsertByOperator != true)
                {
                    //Mostro passi solo se esistono
                    if (Storage.CurrentScheduledActivity.ActivitySteps != null)
                    {
                        _ActivityListSteps = new UGen_TableTextView(ApplicationContext);
                        _ActivityListSteps.Init(FindViewById<LinearLayout>(Resource.Id.CentralLayout), true);
                        _ActivityListSteps.SetTableSize(1, 1, true);
                        _ActivityListSteps.SetTextBold(0, 0, true);
                        _ActivityListSteps.SetSeparatorSize(2, 0);
                    }
                    //Mostro particolare attenzione solo se esiste
                    if (Storage.CurrentScheduledActivity.ActivityNoteParticularAttention != null && Storage.CurrentScheduledActivity.ActivityNoteParticularAttention != string.Empty)
                    {
                        _ActivityAttention = new UGen_TableTextView(ApplicationContext);
                        _ActivityAttention.Init(FindViewById<LinearLayout>(Resource.Id.CentralLayout), true);
                        _ActivityAttention.SetTableSize(1, 1, true);
                        _ActivityAttention.SetTextBold(0, 0, true);
                        _ActivityAttention.SetSeparatorSize(2, 0);
                    }

                    // The attachment grid exists only for non-operator activities. RefreshUI
                    // writes its counters only under the same test.
                    _ActivityAttachments = new UGen_TableButtons(ApplicationContext);
                    _ActivityAttachments.Init(FindViewById<LinearLayout>(Resource.Id.CentralLayout), true);
                    _ActivityAttachments.SetTableSize(3, 4);
                    _ActivityAttachments.SetTitle("ATTACHMENTS:");
                    _ActivityAttachments.SetTitleBold(true);
                    _ActivityAttachments.SetElement(0, 0, Resource.Drawable.Manual, "Manuals");
                    _ActivityAttachments.SetElement(0, 1, Resource.Drawable.File, "Doc.");
                    _ActivityAttachments.SetElement(0, 2, Resource.Drawable.Blueprint, "Drawings");
                    _ActivityAttachments.SetElement(0, 3, Resource.Drawable.SparePart, "Parts");
                    _ActivityAttachments.SetElement(1, 0, Resource.Drawable.Tools2, "Tools");
                    _ActivityAttachments.SetElement(1, 1, Resource.Drawable.Image, "Images");
                    _ActivityAttachments.SetElement(1, 2, Resource.Drawable.Video, "Videos");
                    _ActivityAttachments.SetElement(1, 3, Resource.Drawable.Audio, "Audios");
                    _ActivityAttachments.SetElement(2, 0, Resource.Drawable.Dire, "Files");
                    // Seeds all nine used cells with a "0" counter. Row i / 4 and column i % 4
                    // walk the grid row by row, for example i = 5 gives cell (1, 1) and i = 8
                    // gives cell (2, 0).
                    for (int i = 0; i < 9; i++)
                    {

                        _ActivityAttachments.SetImageNumber(i / 4, i % 4, "0", Resource.Drawable.Oval);
                    }

                    // Each ImageView is attached to its counter cell below, and a click opens the
                    // attachments page for its content type.
                    _ManualButton = new ImageView(this);
                    _ManualButton.Click += delegate (object s, System.EventArgs arg)
                    {
                        OpenAttachment((int)ConstContent.Manuals);
                    };
                    _DocumentButton = new ImageView(this);
                    _DocumentButton.Click += delegate (object s, System.EventArgs arg)
                    {
                        OpenAttachment((int)ConstContent.Documents);
                    };
                    _DrawingButton = new ImageView(this);
                    _DrawingButton.Click += delegate (object s, System.EventArgs arg)
                    {
                        OpenAttachment((int)ConstContent.Drawings);
                    };
                    _SparePartButton = new ImageView(this);
                    _SparePartButton.Click += delegate (object s, System.EventArgs arg)
                    {
                    };
                    _ToolButton = new ImageView(this);
                    _ToolButton.Click += delegate (object s, System.EventArgs arg)
                    {
                        OpenAttachment((int)ConstContent.Tools);
                    };
                    _ImageButton = new ImageView(this);
                    // Unlike the other buttons, images build their own intent and also pass the
                    // image count received by this page as AttachmentsNumber.
                    _ImageButton.Click += delegate (object s, System.EventArgs arg)
                    {
                        Intent changePage = new Intent(this, typeof(ActivityAttachments));
                        changePage.PutStringArrayListExtra("ActivityAttachmentsPath", Intent.GetStringArrayListExtra("ActivityDetailsPath").ToList());
                        changePage.PutExtra("PreviousPage", "ActivityDetails");
                        changePage.PutExtra("AttachmentsType", (int)ConstContent.Images);
                        changePage.PutExtra("AttachmentsNumber", Intent.GetIntExtra("AttachmentsImagesNumber", 0));
                        changePage.PutExtra("IsAttachmentFromScheduledActivity", false);
                        changePage.PutExtra("CanAddAttachment", false);
                        StartActivityForResult(changePage, 0);   //vado a pagina allegati con visualizzazione di quelli del tipo selezionato
                        OverridePendingTransition(Resource.Animation.LeftToRightSlide, Resource.Animation.CurrentPageNoTranslation);   //imposto animazione da sinistra a destra
                    };
                    _VideoButton = new ImageView(this);
                    _VideoButton.Click += delegate (object s, System.EventArgs arg)
                    {
                        OpenAttachment((int)ConstContent.Videos);
                    };
                    _AudioButton = new ImageView(this);
                    _AudioButton.Click += delegate (object s, System.EventArgs arg)
                    {
                        OpenAttachment((int)ConstContent.Audios);
                    };
                    _FileButton = new ImageView(this);
                    _FileButton.Click += delegate (object s, System.EventArgs arg)
                    {
                        OpenAttachment((int)ConstContent.Files);
                    };
                    // Counters come from extras set by the opener, defaulting to 0. Cell (0, 3)
                    // gets no click target here and keeps the seeded counter until RefreshUI sets
                    // the spare-part count.
                    _ActivityAttachments.SetImageNumber(0, 0, Intent.GetIntExtra("AttachmentsManualsNumber", 0).ToString(), _ManualButton, Resource.Drawable.Oval);
                    _ActivityAttachments.SetImageNumber(0, 1, Intent.GetIntExtra("AttachmentsDocumentsNumber", 0).ToString(), _DocumentButton, Resource.Drawable.Oval);
                    _ActivityAttachments.SetImageNumber(0, 2, Intent.GetIntExtra("AttachmentsDrawingsNumber", 0).ToString(), _DrawingButton, Resource.Drawable.Oval);
                    _ActivityAttachments.SetImageNumber(1, 0, Intent.GetIntExtra("AttachmentsToolsNumber", 0).ToString(), _ToolButton, Resource.Drawable.Oval);
                    _ActivityAttachments.SetImageNumber(1, 1, Intent.GetIntExtra("AttachmentsImagesNumber", 0).ToString(), _ImageButton, Resource.Drawable.Oval);
                    _ActivityAttachments.SetImageNumber(1, 2, Intent.GetIntExtra("AttachmentsVideosNumber", 0).ToString(), _VideoButton, Resource.Drawable.Oval);
                    _ActivityAttachments.SetImageNumber(1, 3, Intent.GetIntExtra("AttachmentsAudiosNumber", 0).ToString(), _AudioButton, Resource.Drawable.Oval);
                    _ActivityAttachments.SetImageNumber(2, 0, Intent.GetIntExtra("AttachmentsFilesNumber", 0).ToString(), _FileButton, Resource.Drawable.Oval);

                    _ActivityAttachments.SetSeparatorSize(2, 0);
                }
            }

            // The EXECUTE button is shown unless the opener explicitly sets
            // ActivityDetailsUseExecuteButton to false.
            if (Intent.GetBooleanExtra("ActivityDetailsUseExecuteButton", true))
            {
                UGen_GroupButtons _ExecuteActivityLayout = new UGen_GroupButtons(ApplicationContext);
                _ExecuteActivityLayout.Init(FindViewById<LinearLayout>(Resource.Id.CentralLayout), true);
                _ExecuteActivityLayout.SetNumberCols(1);
                Button _ExecuteButton = new Button(this);
                _ExecuteButton.Text = "EXECUTE";
                // A click only builds a confirmation dialog with YES and NO buttons. All the work
                // is in the YES handler, and NO has no handler here.
                _ExecuteButton.Click += async delegate (object o, System.EventArgs e)
                {
                    Button _YesButton = new Button(ApplicationContext);
                    _YesButton.Text = "YES";
                    _YesButton.Click += async delegate (object s, System.EventArgs arg)
                    {
                        // The order matters. Participation is recorded, the status is switched
                        // using the old State, the local state is updated, and only then is the
                        // database sync awaited.
                        if (Storage.CurrentScheduledActivity != null)
                        {
                            await UILockManager.Execute(RepoManager.ScheduledActivityRepository.SetSchedActivityPartecipation(Storage.CurrentScheduledActivity.ScheduledActivityId));
                            // The current State is passed as the previous status, so this call
                            // must come before the local State is overwritten on the next line.
                            await UILockManager.Execute(RepoManager.ScheduledActivityRepository.SetSchedActivityStatus(rides.protocol.ActivityState.Running, Storage.CurrentScheduledActivity.State, Storage.CurrentScheduledActivity.ScheduledActivityId)); //(Running)
                            Storage.CurrentScheduledActivity.State = rides.protocol.ActivityState.Running;
                            await AppServices.Sync.StartAwaitableDbSync(Sync.DbSyncOptions.IgnoreHistory); // the participation taken part in online, on the device before ActivityExecute writes into it
                            // KeyValuePair cannot be modified in place, so the entry is replaced
                            // with the same key and the Running state. OpenScheduledActivity later
                            // uses this value to pick its branch.
                            Storage.ScheduledActivityList[_ScheduledActivityListPosition] = new KeyValuePair<int, int>(Storage.ScheduledActivityList[_ScheduledActivityListPosition].Key, (int)rides.protocol.ActivityState.Running);
                            // The intent names ActivityExecute but is not started here. It goes
                            // back as result data together with the position.
                            Intent changePage = new Intent(this, typeof(ActivityExecute));
                            changePage.PutExtra("TranslationForNextPage", "BottomToTop");
                            changePage.PutExtra("ScheduledActivityListPosition", _ScheduledActivityListPosition);
                            // Flags the scheduled activity list in Storage as having a pending
                            // change after this state switch.
                            Storage.ActivitiesPendingChangeScheduledActivityList = true;

                            List<rides.protocol.Attachment> ActivityAttachmentList = new List<rides.protocol.Attachment>();
                            // Once running, the activity's attachments are taken from the
                            // scheduled instance, matching OpenScheduledActivity's rule for
                            // running entries.
                            ActivityAttachmentList = await UILockManager.Execute(RepoManager.ActivityAttachmentRepository.GetAttachmentListFromScheduledActivity(Storage.CurrentScheduledActivity.ScheduledActivityId));
                            if (ActivityAttachmentList != null)
                            {
                                changePage.PutExtra("AttachmentsImagesNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == (int)ConstContent.Images));
                                changePage.PutExtra("AttachmentsVideosNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == (int)ConstContent.Videos));
                                // The same key is put again on the next statement, which replaces
                                // this value, so the extra ends up holding the combined count of
                                // files, documents, drawings, manuals and tools.
                                changePage.PutExtra("AttachmentsFilesNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == (int)ConstContent.Files));
                                changePage.PutExtra("AttachmentsFilesNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == (int)ConstContent.Files
                                || Attachments.Content.ContentId == (int)ConstContent.Documents
                                || Attachments.Content.ContentId == (int)ConstContent.Drawings
                                || Attachments.Content.ContentId == (int)ConstContent.Manuals
                                || Attachments.Content.ContentId == (int)ConstContent.Tools));
                                changePage.PutExtra("AttachmentsAudiosNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == (int)ConstContent.Audios));
                                changePage.PutExtra("AttachmentsToolsNumber", ActivityAttachmentList.Count(Attachments => Attachments.Content.ContentId == (int)ConstContent.Tools));
                            }
                            RunningActivityAdditionalInformation vRunningActivityAdditionalInformation = await UILockManager.Execute(RepoManager.ScheduledActivityRepository.GetRunningActivityAdditionalInformation(Storage.CurrentScheduledActivity.ActivityPartecipation));
                            Storage.CurrentRunningActivityAdditionalInformation = vRunningActivityAdditionalInformation;

                            // Result data is set only when there is a current activity. Otherwise
                            // the page closes without it.
                            SetResult(Result.Canceled, changePage);
                        }
                        Finish();
                    };
                    Button _NoButton = new Button(ApplicationContext);
                    _NoButton.Text = "NO";
                    UAlertDialog _RelocateAlarmDialog = new UAlertDialog(this, "Do you want EXECUTE the activity?", _YesButton, _NoButton);
                };
                _ExecuteActivityLayout.Set(_ExecuteButton);
            }
        }

        /// <summary>
        /// Refresh of activity details
        /// </summary>
        protected override async void OnStart()
        {
            // Runs every time the page becomes visible, including after returning from the
            // attachments page, so Storage is read again each time.
            base.OnStart();

            //Se va ad una attività fittizia...
            if (Intent.GetBooleanExtra("AllarmeFittizio", false))
            {
                // When AllarmeFittizio is set, fixed demo texts are written. This writes to every
                // optional row, so it relies on OnCreate having created all of them. RefreshUI
                // then overwrites them if a current activity exists.
                _ActivityTitle.SetElement(0, 0, "TITLE:   ", "ALARM 21 - FR8");
                _ActivityDeadLine.SetElement(0, 0, "SCHEDULED:   ", System.DateTime.Now.ToString("dddd, MMMM dd yyyy"));
                _ActivityPriority.SetElement(0, 0, "PRIORITY:   ", "High", Resource.Drawable.Red_record, null);
                _ActivityCategory.SetElement(0, 0, "CATEGORY/RIDE:   ", "Loop 395");
                _ActivityType.SetElement(0, 0, "TYPE:   ", "Alarm", Resource.Drawable.Alarm_bell, null);
                _ActivitySpecialTools.SetElement(0, 0, "SPECIAL TOOLS:   ", "Not required", Resource.Drawable.Wrench_and_screwdriver, null);
                _ActivitySpareParts.SetElement(0, 0, "SPARE PARTS:   ", "Required", Resource.Drawable.Gearwheel, null);
                _ActivityDescription.SetElement(0, 0, "ACTIVITY DESCRIPTION:", "Relay FR8 located inside the control panel Q1 tripped OFF.\nThis alarm perform a stop of the cycle.\nIn some particular operating condition to this alarm can follow a running overtime alarm of the inverter INV1.");
                _ActivityListSteps.SetElement(0, 0, "ACTIVITY STEPS", "Restore:\n - the alarm pressing the blu push button on the unit FR8\n - Check the motor M8 and its gear box");
                _ActivityAttention.SetElement(0, 0, "ATTENTION:", "Be careful not to get a shock in the control cabinet!");
            }

            // Fills the rows from Storage.CurrentScheduledActivity. When that is null, the rows
            // keep whatever they already show.
            RefreshUI();
        }
        protected override void OnResume()
        {
            base.OnResume();
            // Points AppServices.Broadcast at this page each time it comes to the foreground, then
            // refreshes the network status display.
            AppServices.Broadcast.UpdateReceiverContext(this);
            RefreshNetworkStatus();
        }

        /// <summary>
        /// Copies the fields of Storage.CurrentScheduledActivity into the rows built by OnCreate.
        /// It uses the same creation conditions, so it writes only to rows that exist.
        /// </summary>
        private void RefreshUI()
        {
            if (Storage.CurrentScheduledActivity != null)
            {
                _ActivityTitle.SetElement(0, 0, "TITLE:   ", Storage.CurrentScheduledActivity.ActivityShortDescr);
                _ActivityDeadLine.SetElement(0, 0, "SCHEDULED:   ", Storage.CurrentScheduledActivity.ExecutionDate.ToString("dddd, dd MMMM yyyy"));
                // A 128 dp square bitmap holding a circle of radius 64 dp centred at (64, 64),
                // which fills the square. It is drawn in the urgency colour and used as the
                // priority icon.
                Bitmap bitmap = Bitmap.CreateBitmap(ConvertDpToPixels(128), ConvertDpToPixels(128), Bitmap.Config.Argb8888);
                Paint paintColor = new Paint();
                paintColor.AntiAlias = true;
                // The urgency colour is read as RRGGBB hex pairs, so it needs at least six hex
                // characters. For example "FF8000" gives red 255, green 128, blue 0.
                paintColor.Color = new Color(System.Convert.ToInt32(Storage.CurrentScheduledActivity.UrgencyCode.Color.Substring(0, 2), 16), System.Convert.ToInt32(Storage.CurrentScheduledActivity.UrgencyCode.Color.Substring(2, 2), 16), System.Convert.ToInt32(Storage.CurrentScheduledActivity.UrgencyCode.Color.Substring(4, 2), 16)); //Il colore in formato RGB imposto è RRGGBB
                Canvas colorCanvas = new Canvas(bitmap);
                colorCanvas.DrawCircle(ConvertDpToPixels(64), ConvertDpToPixels(64), ConvertDpToPixels(64), paintColor);
                _ActivityPriority.SetElement(0, 0, "PRIORITY:   ", Storage.CurrentScheduledActivity.UrgencyCode.Description + " ", bitmap, null);
                // The row is cleared first. Ride takes precedence over Category, and if both are
                // null the row keeps the CATEGORY/RIDE label with an empty value.
                _ActivityCategory.SetElement(0, 0, "CATEGORY/RIDE:   ", string.Empty);
                if (Storage.CurrentScheduledActivity.Ride != null)
                {
                    _ActivityCategory.SetElement(0, 0, "RIDE:   ", Storage.CurrentScheduledActivity.Ride.Name);
                }
                else if (Storage.CurrentScheduledActivity.Category != null)
                {
                    _ActivityCategory.SetElement(0, 0, "CATEGORY:   ", Storage.CurrentScheduledActivity.Category.Description);
                }
                if (Storage.CurrentScheduledActivity.ActivityType != null)
                {
                    // Type ids 1 to 4 pick an icon. Any other id, or a null ActivityType, leaves
                    // the TYPE row as it was.
                    if (Storage.CurrentScheduledActivity.ActivityType.ActivityTypeId == 3)    //CHECK(RONDA)
                    {
                        _ActivityType.SetElement(0, 0, "TYPE:   ", Storage.CurrentScheduledActivity.ActivityType.Description + " ", Resource.Drawable.Sheet_with_a_pen, null); //Colora l'icona del tipo attività diversamente a seconda del tipo
                    }
                    else if (Storage.CurrentScheduledActivity.ActivityType.ActivityTypeId == 1)   //TASK
                    {
                        _ActivityType.SetElement(0, 0, "TYPE:   ", Storage.CurrentScheduledActivity.ActivityType.Description + " ", Resource.Drawable.Two_green_file, null);
                    }
                    else if (Storage.CurrentScheduledActivity.ActivityType.ActivityTypeId == 2)   //ALARM
                    {
                        _ActivityType.SetElement(0, 0, "TYPE:   ", Storage.CurrentScheduledActivity.ActivityType.Description + " ", Resource.Drawable.Alarm_bell, null);
                    }
                    else if (Storage.CurrentScheduledActivity.ActivityType.ActivityTypeId == 4)   //OPERATOR -> stessa icona di ALARM
                    {
                        _ActivityType.SetElement(0, 0, "TYPE:   ", Storage.CurrentScheduledActivity.ActivityType.Description + " ", Resource.Drawable.Alarm_bell, null);
                    }
                }

                // Same test as in OnCreate, so the special tools, spare parts, steps, attention
                // and attachment rows used below exist whenever this branch runs.
                if (Storage.CurrentScheduledActivity.ActivityInsertByOperator != true)
                {
                    if (Storage.CurrentScheduledActivity.Instrument != null && Storage.CurrentScheduledActivity.Instrument.Count > 0)
                    {
                        _ActivitySpecialTools.SetElement(0, 0, "SPECIAL TOOLS:   ", "Required ", Resource.Drawable.Wrench, null);
                        if (Storage.CurrentScheduledActivity.Instrument.Count > 0)
                        {
                            // Sets the tools cell (1, 0) to the instrument count. At the end of
                            // this branch it is set again from the AttachmentsToolsNumber extra,
                            // and that later value is the one shown.
                            _ActivityAttachments.SetImageNumber(1, 0, Storage.CurrentScheduledActivity.Instrument.Count.ToString(), Resource.Drawable.Oval);
                        }
                    }
                    else
                    {
                        _ActivitySpecialTools.SetElement(0, 0, "SPECIAL TOOLS:   ", "Not required ", Resource.Drawable.Wrench_and_screwdriver, null);
                    }
                    if (Storage.CurrentScheduledActivity.SpareParts != null && Storage.CurrentScheduledActivity.SpareParts.Count > 0)
                    {
                        _ActivitySpareParts.SetElement(0, 0, "SPARE PARTS:   ", "Required ", Resource.Drawable.Gearwheel, null);
                        if (Storage.CurrentScheduledActivity.SpareParts.Count > 0)
                        {
                            // The spare parts cell (0, 3) is set only here and is not overwritten
                            // later.
                            _ActivityAttachments.SetImageNumber(0, 3, Storage.CurrentScheduledActivity.SpareParts.Count.ToString(), Resource.Drawable.Oval);
                        }
                    }
                    else
                    {
                        _ActivitySpareParts.SetElement(0, 0, "SPARE PARTS:   ", "Not required ", Resource.Drawable.Gearwheel_right, null);
                    }
                }

                // Same non-empty test that decided whether the description row was created.
                if (Storage.CurrentScheduledActivity.ActivityLongDescr != null && Storage.CurrentScheduledActivity.ActivityLongDescr != string.Empty)
                {
                    _ActivityDescription.SetElement(0, 0, "ACTIVITY DESCRIPTION:", Storage.CurrentScheduledActivity.ActivityLongDescr);
                }

                if (Storage.CurrentScheduledActivity.ActivityInsertByOperator != true)
                {
                    //Mostro passi solo se esistono
                    if (Storage.CurrentScheduledActivity.ActivitySteps != null)
                    {
                        StringBuilder ActivityStepsStringBuilder = new StringBuilder();
                        // Builds one numbered line per step, separated by newlines with none
                        // trailing. Steps "A" and "B" give "1) A\n2) B".
                        for (int i = 0; i < Storage.CurrentScheduledActivity.ActivitySteps.Count; i++)
                        {
                            if (i != 0)
                            {
                                ActivityStepsStringBuilder.AppendFormat("\n");
                            }
                            ActivityStepsStringBuilder.AppendFormat("{0}) {1}", i + 1, Storage.CurrentScheduledActivity.ActivitySteps[i].ShortDescr);
                        }

                        _ActivityListSteps.SetElement(0, 0, "ACTIVITY STEPS", ActivityStepsStringBuilder.ToString());
                    }
                    //Mostro particolare attenzione solo se esiste
                    if (Storage.CurrentScheduledActivity.ActivityNoteParticularAttention != null && Storage.CurrentScheduledActivity.ActivityNoteParticularAttention != string.Empty)
                    {
                        _ActivityAttention.SetElement(0, 0, "ATTENTION:", Storage.CurrentScheduledActivity.ActivityNoteParticularAttention);
                    }

                    // Counters are rewritten from the extras on every refresh. They follow what
                    // the page was opened with, not attachment changes made since.
                    _ActivityAttachments.SetImageNumber(0, 0, Intent.GetIntExtra("AttachmentsManualsNumber", 0).ToString(), Resource.Drawable.Oval);
                    _ActivityAttachments.SetImageNumber(0, 1, Intent.GetIntExtra("AttachmentsDocumentsNumber", 0).ToString(), Resource.Drawable.Oval);
                    _ActivityAttachments.SetImageNumber(0, 2, Intent.GetIntExtra("AttachmentsDrawingsNumber", 0).ToString(), Resource.Drawable.Oval);
                    _ActivityAttachments.SetImageNumber(1, 1, Intent.GetIntExtra("AttachmentsImagesNumber", 0).ToString(), Resource.Drawable.Oval);
                    _ActivityAttachments.SetImageNumber(1, 2, Intent.GetIntExtra("AttachmentsVideosNumber", 0).ToString(), Resource.Drawable.Oval);
                    _ActivityAttachments.SetImageNumber(1, 3, Intent.GetIntExtra("AttachmentsAudiosNumber", 0).ToString(), Resource.Drawable.Oval);
                    _ActivityAttachments.SetImageNumber(2, 0, Intent.GetIntExtra("AttachmentsFilesNumber", 0).ToString(), Resource.Drawable.Oval);
                    _ActivityAttachments.SetImageNumber(1, 0, Intent.GetIntExtra("AttachmentsToolsNumber", 0).ToString(), Resource.Drawable.Oval);
                }
            }
        }

        /// <summary>
        /// Start a sub activity (in this case go back from ActivityAttachment with some intent data or with back button)
        /// </summary>
        /// <param name="requestCode">The request code</param>
        /// <param name="resultCode">The result status code (Ok, Cancel, FirstUser)</param>
        /// <param name="data">The data from returning activity</param>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Handles every return from a page started here, whatever the request code or result.
            base.OnActivityResult(requestCode, resultCode, data);

            //Se c'è un intent ritornato dalla pagina dalla quale si torna indietro allora si va a pagina precedente
            if (data != null)
            {
                // GetStringExtra returns null when the key is missing, and CompareTo would then
                // fail. Any page returning data here must set Translation. A value other than the
                // two listed leaves the transition unchanged.
                if (data.GetStringExtra("Translation").CompareTo("TopToBottom") == 0)   //Voglio far tornare indietro a ActivityDetails da sopra a sotto
                {
                    OverridePendingTransition(Resource.Animation.TopToBottomSlide, Resource.Animation.BottomNoTranslation);   //Imposto animazione da sopra a sotto
                }
                else if (data.GetStringExtra("Translation").CompareTo("LeftToRight") == 0)  //Voglio far tornare indietro a ActivityDetails da sinistra a destra
                {
                    OverridePendingTransition(Resource.Animation.RightToLeftSlide, Resource.Animation.LeftNoTranslation);  //Imposto animazione da destra a sinistra
                }
                // A MainMenu request is passed on through OnBack, so each page in the chain closes
                // in turn back to the menu.
                if (data.GetStringExtra("PreviousPage") == "MainMenu")
                {
                    OnBack("MainMenu");
                }
            }
        }

        #region Interfaccia GestureDetector.IOnGestureListener
        /// <summary>
        /// Every touch reaches the gesture detector before the child views. When it reports the
        /// event handled, such as a fling that opened a neighbour, the event stops here and the
        /// views never see it.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            if (_GestureDetector != null && _GestureDetector.OnTouchEvent(e))
            {
                return true;
            }
            return base.DispatchTouchEvent(e);
        }
        /// <summary>
        /// Touches that no view consumed are reported as handled.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            return true;
        }
        /// <summary>
        /// _GestureDetector is built with SwipeListener, not with this page. These interface
        /// members only return fixed values.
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
        /// Turns horizontal flings into navigation to the next or previous scheduled activity. It
        /// reads the page's private position, which a nested class may do.
        /// </summary>
        class SwipeListener : GestureDetector.SimpleOnGestureListener
        {
            private ActivityDetails _ActivityDetails;

            public SwipeListener(ActivityDetails activityDetails)
            {
                _ActivityDetails = activityDetails;
            }

            public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
            {
                // A leftward fling, where the start x exceeds the end x, moves to the next entry.
                // It needs a travel and a speed above the dp thresholds converted to pixels. For
                // example, 600 to 300 px is 300 px of travel, compared with the converted
                // DistanceThreshold.
                if (e1.GetX() - e2.GetX() > _ActivityDetails.ConvertDpToPixels(RRConstants.DistanceThreshold) && System.Math.Abs(velocityX) > _ActivityDetails.ConvertDpToPixels(RRConstants.VelocityThreshold))
                {
                    // Only moves when a next entry exists. At the last entry the fling is not
                    // consumed.
                    if (_ActivityDetails._ScheduledActivityListPosition < Storage.ScheduledActivityList.Count - 1)
                    {
                        _ActivityDetails.OpenScheduledActivity(false);
                        return true;
                    }
                    return false;
                }
                else if (e2.GetX() - e1.GetX() > _ActivityDetails.ConvertDpToPixels(RRConstants.DistanceThreshold) && System.Math.Abs(velocityX) > _ActivityDetails.ConvertDpToPixels(RRConstants.VelocityThreshold))
                {
                    // At the first entry nothing happens and the fling is reported unhandled.
                    if (_ActivityDetails._ScheduledActivityListPosition > 0)
                    {
                        _ActivityDetails.OpenScheduledActivity(true);
                        return true;
                    }
                    return false;
                }
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Shows or hides the wait dialog as the lock manager's IsBusy changes, and reports any
        /// error message.
        /// </summary>
        public override void Activity_OnBusy(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Only IsBusy changes are handled. Changes to other properties are ignored.
            if (args.PropertyName == Common.GetPropertyName(() => new UILockManager().IsBusy))
            {
                UILockManager _SourceObject = sender as UILockManager;
                // The dialog is hidden both when not busy and when the sender is not a
                // UILockManager.
                if (_SourceObject != null && _SourceObject.IsBusy)
                {
                    PresentationManager.ShowWaitDialog(this, "Busy", "Retrieving ....", false);
                }
                else
                {
                    PresentationManager.HideWaitDialog();
                }
                if (_SourceObject != null)
                {
                    // A non-empty ErrorMessage is shown as a long toast on each IsBusy change
                    // where it is still set.
                    string _ErrorMessage = _SourceObject.ErrorMessage;
                    if (!string.IsNullOrEmpty(_ErrorMessage))
                        Toast.MakeText(this, _ErrorMessage, ToastLength.Long).Show();
                }
            }
        }
    }
}
