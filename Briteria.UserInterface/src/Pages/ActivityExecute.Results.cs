/*
 * Handles the results that pages launched from the activity-execution screen hand back, and keeps
 * the screen's pending attachment lists, step note and picture icons and attachment counters in
 * step with the local database. OnActivityResult switches on the request code: it stamps and
 * queues step photos, saves notes on the participation or a step state, replaces pending
 * attachment lists, and refreshes custom-step, spare-part and step-image views.
 * GetOrInsertStepState, used by the photo and note paths, finds or creates the user's step state
 * in _myStepStates under _lockMyStepState. SetStepPicNoteIcon reads the same pending lists,
 * _attachments and _deletedAttachmentIds that the result cases update. DeleteUnsavedAttachments
 * throws those pending lists away; the Back key saves before leaving, and touches reach the
 * gesture detector before the views.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Briteria.BusinessLogic;
using Briteria.Common;
using Briteria.DataBuffer;
using Briteria.DataLogic;
using Briteria.Logger;
using Briteria.Storage;
using Briteria.Storage.Entities;
using Briteria.Storage.Repositories;
using static Briteria.Storage.SerDes;
using Briteria.UIEntities;
using Briteria.UIEntities.Entities;
using Briteria.UIEntities.Enums;
using Briteria.UIEntities.Entities.Enum;
using Briteria.UserInterface.Datastore;
using SQLite;
using System;
using System.Collections.Generic;
using Path = System.IO.Path;
using System.Linq;

namespace Briteria.UserInterface.Pages
{
    partial class ActivityExecute : UActivity,
        GestureDetector.IOnGestureListener
    {
        /// <summary>
        /// Removes every pending attachment of all four kinds through DeleteAttachmentsFromApp,
        /// empties the pending lists and the deleted-id list, then reloads _attachments from the
        /// database. A caller may pass its own connection, which is used and left open; otherwise
        /// one is opened for the current user just for this call.
        /// </summary>
        private void DeleteUnsavedAttachments(SQLite.SQLiteConnection connection = null)
        {
            // When AnyDirtyAttachments(true) reports nothing to discard, the method returns before
            // any connection is opened or any list is touched.
            if (!AnyDirtyAttachments(true))
                return;

            // Records who owns the connection: only a connection opened here is closed and
            // disposed at the end, while a caller's connection stays open for its further use.
            bool connectionCreated = false;
            if (connection == null)
            {
                connection = App.Storage.NewDbConnection(AppSettings.CurrentUser.UserId);
                connectionCreated = true;
            }

            // Ids are gathered from the image, video, audio and file pending lists in that order,
            // and removed in one repository call.
            var ids = new List<int>();
            ids.AddRange(_pendingAttImages.Select(a => a.AttachmentId));
            ids.AddRange(_pendingAttVideos.Select(a => a.AttachmentId));
            ids.AddRange(_pendingAttAudios.Select(a => a.AttachmentId));
            ids.AddRange(_pendingAttFiles.Select(a => a.AttachmentId));

            var repo = new AttachmentDbRepo(connection);
            repo.DeleteAttachmentsFromApp(ids);
            _pendingAttImages.Clear();
            _pendingAttVideos.Clear();
            _pendingAttAudios.Clear();
            _pendingAttFiles.Clear();

            // The deleted-id list is cleared as well, so after the reload the counts and icons
            // rest on database contents alone, with no pending additions or removals left.
            _deletedAttachmentIds.Clear();
            _attachments = repo.GetScheduledActivityAttachments(_activity);

            // Closing and disposing happen only for a connection this method opened itself.
            if (connectionCreated)
            {
                connection.Close();
                connection.Dispose();
            }
        }

        /// <summary>
        /// Marks the step view at stepIndex in _stepViews as having notes or pictures and picks one
        /// of six arrow drawables. stepIndex addresses the view, while stepId and localStepId
        /// identify the step in the state, attachment and step lists.
        /// </summary>
        private void SetStepPicNoteIcon(int stepIndex, int stepId, int? localStepId)
        {
            // The user's own note counts only when the step has a local id: states are matched on
            // LocalStepId and must carry a non-empty note, so a null localStepId makes this false.
            bool myNotesPresent = localStepId.HasValue && _myStepStates.Any(
                s => ((s.LocalStepId.HasValue) &&
                      (s.LocalStepId.Value == localStepId.Value) &&
                      !string.IsNullOrEmpty(s.Note)));

            // Matches on StepId in both the activity's step states and the user's own states, so a
            // user state that carries the StepId also counts here.
            var othersNotesPresent = _activity.StepStates.Any(
                s => s.StepId == stepId && !string.IsNullOrEmpty(s.Note))
                || _myStepStates.Any(
                       s => s.StepId == stepId && !string.IsNullOrEmpty(s.Note));

            var notesPresent = myNotesPresent || othersNotesPresent;

            // A picture is present if a pending image names this step or a saved attachment on
            // this step is not marked deleted; saved attachments are not filtered by ContentId, so
            // any saved kind on the step counts.
            var picturesPresent = _pendingAttImages.Any(
                w => w.StepId == stepId)
                || _attachments.Any(a => a.StepId == stepId && !_deletedAttachmentIds.Contains(a.Id));

            // Read only when no picture is present, to choose the "required" variant of the arrow.
            var picturesRequired = _activity.Steps.Any(
                s => s.StepId == stepId && s.PictureRequired);

            // Markers are only ever set here, never cleared, so a step whose note or picture has
            // gone keeps the marker set earlier.
            if(notesPresent)
                _stepViews[stepIndex].SetNotePresent();

            if(picturesPresent)
                _stepViews[stepIndex].SetPicPresent();

            // Example: note present, no picture, picture required gives NoteYesPicYesRequired.
            // With a picture present, the required flag plays no part.
            if (notesPresent)
            {
                if (picturesPresent)
                    _stepViews[stepIndex].SetImageArrow(Resource.Drawable.NoteYesPicYes);
                else
                {
                    if (picturesRequired)
                        _stepViews[stepIndex].SetImageArrow(Resource.Drawable.NoteYesPicYesRequired);
                    else
                        _stepViews[stepIndex].SetImageArrow(Resource.Drawable.NoteYesPicNo);
                }
            }
            else
            {
                if (picturesPresent)
                    _stepViews[stepIndex].SetImageArrow(Resource.Drawable.NoteNoPicYes);
                else
                {
                    if (picturesRequired)
                        _stepViews[stepIndex].SetImageArrow(Resource.Drawable.NoteNoPicYesRequired);
                    else
                        _stepViews[stepIndex].SetImageArrow(Resource.Drawable.NoteNoPicNo);
                }
            }
        }

        /// <summary>
        /// Handles every result returned to this screen; it is async void, so its awaits run on
        /// after the method returns. Finish and pause requests are forwarded first, whatever the
        /// result code. All other work needs Result.Ok and a loaded _activity. Exceptions thrown in
        /// the try, including after an await, reach LogAndShow. The transition handling after the
        /// try runs in every case except where a branch returns early.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                // The details page's execute and partial-execute returns are replayed as taps on
                // the finish and pause buttons, before the result code is checked.
                if (requestCode == RESULT_FROM_ACTIVITY_DETAILS_EXECUTE)
                    finishButton_Click(finishButton, EventArgs.Empty);
                else if (requestCode == RESULT_FROM_ACTIVITY_DETAILS_PARTIAL_EXECUTE)
                    pauseButton_Click(pauseButton, EventArgs.Empty);

                // A cancelled result, or no loaded activity, skips every case below and goes
                // straight to the transition handling.
                if (resultCode == Result.Ok && _activity != null)
                {
                    var currentUserId = AppSettings.CurrentUser.UserId;

                    // Declared before the switch so each case can assign the connection and
                    // repositories it needs under shared names.
                    SQLiteAsyncConnection asyncConnection = null;
                    ActivityDbRepoAsync activityDbRepo = null;
                    ActivityDbRepo stepStateRepo = null;

                    switch (requestCode)
                    {

                        // The camera has written to _selectedStepTargetFile, which was set before
                        // launch. When the current park's configuration asks for compression, the
                        // file is resized in place before the text is written onto it.
                        case PICTURE_FROM_STEP:
                            {
                                string filepath = _selectedStepTargetFile;

                                if (AppSettings.CurrentPark.Configuration.Compress)
                                {
                                    ResizeImage(filepath);
                                }

                                // The new attachment has AttachmentId 0, is flagged as locally
                                // available and to upload, and is tied to the selected step and to
                                // the scheduled activity.
                                DB_Attachment stepPicAdded = new DB_Attachment()
                                {
                                    AttachmentId = 0,
                                    FileLocalAvailable = true,
                                    ToUpload = true,
                                    FileName = Path.GetFileName(filepath),
                                    FullFilePath = filepath,
                                    StepId = _selectedStepId,
                                    ScheduledActivityId = _activity.ScheduledActivityId
                                };

                                // WRITE DATA ON IMAGE TAKEN
                                asyncConnection = App.Storage.NewAsyncDbConnection(currentUserId);

                                // GetInfo supplies the first and last name that are written onto
                                // the image.
                                var info = await GetInfo(asyncConnection);

                                // The GPS manager is created only to read the last known latitude
                                // and longitude strings, and is disposed right after the stamping.
                                var gpsCoords = new Utils.GpsLocationManager(this);
                                // Writes four formatted lines onto the image file at filepath: the
                                // current date, the user's name, the latitude and the longitude.
                                Globals.WriteTextOnImage(
                                    string.Format(AppResources.TextGeneric_write_on_image_date, DateTime.Now),
                                    string.Format(AppResources.TextGeneric_write_on_image_user, info.FirstName, info.LastName),
                                    string.Format(AppResources.TextGeneric_write_on_image_latitude, gpsCoords.LastKnownLatitudeStr),
                                    string.Format(AppResources.TextGeneric_write_on_image_longitude, gpsCoords.LastKnownLongitudeStr),
                                    filepath, this, App.Global.TempDataPath, AppSettings.CurrentPark.ParkIndex, false);
                                gpsCoords.Dispose();

                                // The photo is only queued as pending here; nothing saves it as an
                                // attachment in this case.
                                _pendingAttImages.Add(stepPicAdded);

                                // 28/04/2020 : aggiorno subito lo stato dello step se il punto ha foto obbligatoria
                                //              questo evita l'apertura di un nuovo stato dello step quando dall'attivita viene
                                //              inserita una nota in uno step dove era obbligatoria la foto
                                //              l'attuale struttura infatti apre poi un nuovo StepStateEx utilizzando l'attuale.
                                //              Nell'immediato per ovviare a questo problema faccio l'unica cosa possibile, ovvero
                                //              l'aggiornamento del record dello step relativo a come si e' concluso il punto.

                                stepStateRepo = new ActivityDbRepo(App.Storage.NewDbConnection(currentUserId));
                                // _selectedStepPosition indexes both _activity.Steps and
                                // _stepViews, so the two must hold the steps in the same order.
                                var step = _activity.Steps[_selectedStepPosition];
                                // If the step state cannot be found or created, the user sees a
                                // toast and the method returns: the photo stays queued, but the
                                // icon, the counter and the transition handling are skipped.
                                var stepState = GetOrInsertStepState(step, currentUserId, stepStateRepo);
                                if (stepState == null)
                                {
                                    Toast.MakeText(this, AppResources.Msg_Generic_unexpected_error, ToastLength.Short).Show();
                                    Logger.Logger.Default.Log(
                                        $"ActivityResult - PICTURE_FROM_STEP - ActivityStepStateEx is null",
                                        Logger.LogType.Error);
                                    return;
                                }

                                // The step state record is updated at once with the last known
                                // position from AppServices.Location, which is a separate source
                                // from the GPS manager used for the stamp.
                                stepStateRepo.UpdateStepStateFromApp(stepState, AppServices.Location.LastKnownLatitude, AppServices.Location.LastKnownLongitude);
                                SetStepPicNoteIcon(_selectedStepPosition, step.StepId, step.LocalStepId);
                                // Image counter = saved image attachments not marked deleted + all
                                // pending images. Example: 3 saved images, one of them deleted,
                                // and 2 pending gives 4, shown in cell (0,0).
                                var allImages = _attachments.Count(a => a.ContentId == (int)ConstContent.Images && !_deletedAttachmentIds.Contains(a.Id)) + _pendingAttImages.Count;
                                _attachmentsView.SetImageNumber(0, 0, allImages.ToString(), Resource.Color.WhiteSmoke);

                                // Restores the scroll offset kept in Globals.scrollY; Post delays
                                // it until the view has been laid out again.
                                ScrollView sv = FindViewById<ScrollView>(Resource.Id.activity_content);
                                sv.Post(() => { sv.ScrollTo(0, Globals.scrollY); });
                                break;
                            }

                        // A stepId of 0 (also the default when the extra is missing) marks an
                        // activity-level note; any other value is a note on that step, with
                        // stepIndex addressing its note text view.
                        case RESULT_FROM_EDIT_NOTE:
                            {
                                string notes = data.GetStringExtra("EditTextPage_EditNotes");
                                int stepId = data.GetIntExtra("EditTextPage_StepId", 0);
                                int stepIndex = data.GetIntExtra("EditTextPage_StepIndex", 0);
                                // Activity note: a participation row is inserted only when none
                                // exists and the note is non-empty.
                                if (stepId == 0)
                                {
                                    asyncConnection = App.Storage.NewAsyncDbConnection(currentUserId);
                                    activityDbRepo = new ActivityDbRepoAsync(asyncConnection);

                                    // inserisce se non esiste l'annotazione per l'attivita
                                    if (_myPartecipation == null && !string.IsNullOrEmpty(notes))
                                        _myPartecipation = await activityDbRepo.InsertPartecipationFromApp(_activity, currentUserId);

                                    // With an existing participation, an empty note is still shown
                                    // and saved, which clears the note.
                                    if (_myPartecipation != null)
                                    {
                                        _myNotesView.Set(AppResources.ActivitiesExecute_add_notes, AppResources.ActivitiesExecute_notes_wmk, notes);
                                        _myPartecipation.Note = notes;
                                        await activityDbRepo.UpdatePartecipationFromApp(_myPartecipation);
                                    }
                                }
                                else
                                {
                                    stepStateRepo = new ActivityDbRepo(App.Storage.NewDbConnection(currentUserId));

                                    var step = _activity.Steps.FirstOrDefault(s => s.StepId == stepId);
                                    ActivityStepStateEx stepState = null;

                                    // Only a non-empty note looks up or creates the step state;
                                    // with an empty note stepState stays null and the update block
                                    // below is skipped.
                                    if (!string.IsNullOrEmpty(notes))
                                    {
                                        stepState = GetOrInsertStepState(step, currentUserId, stepStateRepo);
                                        if (stepState == null)
                                        {
                                            Toast.MakeText(this, AppResources.Msg_Generic_unexpected_error, ToastLength.Short).Show();
                                            Logger.Logger.Default.Log(
                                                $"ActivityResult - RESULT_FROM_EDIT_NOTE - ActivityStepStateEx is null",
                                                Logger.LogType.Error);
                                            // A failed lookup leaves the view and the database
                                            // untouched and skips the transition handling.
                                            return;
                                        }
                                    }

                                    if (stepState != null)
                                    {
                                        // The text view, the cached state and the database record
                                        // are updated in that order, and then the step's icon is
                                        // recomputed from the updated state.
                                        _stepNoteTexts[stepIndex].Text = notes;
                                        stepState.Note = notes;
                                        stepStateRepo.UpdateStepStateFromApp(stepState, AppServices.Location.LastKnownLatitude, AppServices.Location.LastKnownLongitude);

                                        SetStepPicNoteIcon(_selectedStepPosition, step.StepId, step.LocalStepId);
                                    }
                                }

                                break;
                            }
                        // The participation arrives as an XML string. When no participation exists
                        // yet, one is inserted first so that its Id, ScheduledActivityId and User
                        // can be copied onto the returned object, which then replaces
                        // _myPartecipation and is saved.
                        case RESULT_FROM_ACTIVITY_PARTECIPATION:
                            if (data.HasExtra("TravelDetails_Partecipation"))
                            {
                                ActivityPartecipationEx partecipation = null;
                                TryXmlStringToObject<ActivityPartecipationEx>(data.GetStringExtra("TravelDetails_Partecipation"), out partecipation);

                                asyncConnection = App.Storage.NewAsyncDbConnection(currentUserId);
                                activityDbRepo = new ActivityDbRepoAsync(asyncConnection);

                                if (_myPartecipation == null)
                                {
                                    _myPartecipation = await activityDbRepo.InsertPartecipationFromApp(_activity, currentUserId);
                                    partecipation.Id = _myPartecipation.Id;
                                    partecipation.ScheduledActivityId = _myPartecipation.ScheduledActivityId;
                                    partecipation.User = _myPartecipation.User;
                                }

                                _myPartecipation = partecipation;
                                await activityDbRepo.UpdatePartecipationFromApp(_myPartecipation);
                            }
                            break;

                        // The attachment page returns the full pending list for one kind, which
                        // replaces the current list; an AttachmentsType that is missing (-1) or
                        // not image, audio or video goes to the file list.
                        case RESULT_FROM_ACTIVITY_ATTACHMENT:
                            {
                                if (data.HasExtra("UnsavedAttachments"))
                                {
                                    var attachments = new List<DB_Attachment>();
                                    // Each element is one DB_Attachment serialized as XML.
                                    foreach (string element in data.GetStringArrayListExtra("UnsavedAttachments"))
                                    {
                                        var encoding = XmlEncoding.None;
                                        DB_Attachment att = SerDes.XmlStringToObject<DB_Attachment>(element, out encoding);
                                        attachments.Add(att);
                                    }

                                    switch (data.GetIntExtra("AttachmentsType", -1))
                                    {
                                        case (int)ConstContent.Images:
                                            // Clearing before reassigning empties the old list
                                            // object itself, so any other reference to it also
                                            // sees it empty.
                                            _pendingAttImages.Clear();
                                            _pendingAttImages = attachments;
                                            break;
                                        case (int)ConstContent.Audios:
                                            _pendingAttAudios.Clear();
                                            _pendingAttAudios = attachments;
                                            break;
                                        case (int)ConstContent.Videos:
                                            _pendingAttVideos.Clear();
                                            _pendingAttVideos = attachments;
                                            break;
                                        default:
                                            _pendingAttFiles.Clear();
                                            _pendingAttFiles = attachments;
                                            break;
                                    } // end switch
                                }

                                // Returned deleted ids are merged in without duplicates; they only
                                // leave the list through DeleteUnsavedAttachments.
                                if (data.HasExtra("DeletedAttachments"))
                                {
                                    int[] deletedAttIds = data.GetIntArrayExtra("DeletedAttachments");
                                    foreach (int id in deletedAttIds)
                                    {
                                        if (!_deletedAttachmentIds.Contains(id))
                                            _deletedAttachmentIds.Add(id);
                                    }
                                }


                                // update images count
                                var imagesCount = _attachments.Count(a => a.ContentId == (int)ConstContent.Images && !_deletedAttachmentIds.Contains(a.Id)) + _pendingAttImages.Count;
                                // Each counter shows "+" in GrayDark at zero, or else the number
                                // in WhiteSmoke. The cells are (0,0) images, (0,1) videos, (0,2)
                                // audios and (1,0) files.
                                if (imagesCount == 0)
                                    _attachmentsView.SetImageNumber(0, 0, "+", Resource.Color.GrayDark);
                                else
                                    _attachmentsView.SetImageNumber(0, 0, imagesCount.ToString(), Resource.Color.WhiteSmoke);

                                // update videos count
                                var videosCount = _attachments.Count(a => a.ContentId == (int)ConstContent.Videos && !_deletedAttachmentIds.Contains(a.Id)) + _pendingAttVideos.Count;
                                if (videosCount == 0)
                                    _attachmentsView.SetImageNumber(0, 1, "+", Resource.Color.GrayDark);
                                else
                                    _attachmentsView.SetImageNumber(0, 1, videosCount.ToString(), Resource.Color.WhiteSmoke);

                                // update sound count
                                var soundCount = _attachments.Count(a => a.ContentId == (int)ConstContent.Audios && !_deletedAttachmentIds.Contains(a.Id)) + _pendingAttAudios.Count;
                                if (soundCount == 0)
                                    _attachmentsView.SetImageNumber(0, 2, "+", Resource.Color.GrayDark);
                                else
                                    _attachmentsView.SetImageNumber(0, 2, soundCount.ToString(), Resource.Color.WhiteSmoke);

                                // update files count
                                var filesCount = _attachments.Count(a => a.ContentId != (int)ConstContent.Images &&
                                                                                 a.ContentId != (int)ConstContent.Videos &&
                                                                                 a.ContentId != (int)ConstContent.Audios && !_deletedAttachmentIds.Contains(a.Id)) + _pendingAttFiles.Count;
                                // Files count every saved attachment whose ContentId is not image,
                                // video or audio, plus the pending files.
                                if (filesCount == 0)
                                    _attachmentsView.SetImageNumber(1, 0, "+", Resource.Color.GrayDark);
                                else
                                    _attachmentsView.SetImageNumber(1, 0, filesCount.ToString(), Resource.Color.WhiteSmoke);
                                break;
                            }

                        // A photo taken from the attachment page: the path comes from the intent
                        // and replaces _selectedStepTargetFile, and no StepId is set, so the image
                        // belongs to the activity rather than to a step.
                        case RESULT_FROM_ACTIVITY_ATTACHMENT_CAMERA:
                            {
                                _selectedStepTargetFile = data.GetStringExtra("StepTargetFile");

                                DB_Attachment att = new DB_Attachment()
                                {
                                    AttachmentId = 0,
                                    FileLocalAvailable = true,
                                    ToUpload = true,
                                    FileName = Path.GetFileName(_selectedStepTargetFile),
                                    FullFilePath = _selectedStepTargetFile,
                                    ScheduledActivityId = _activity.ScheduledActivityId,
                                    UserId = AppSettings.CurrentUser.UserId
                                };
                                _pendingAttImages.Add(att);

                                // update images count
                                var imagesCount = _attachments.Count(a => a.ContentId == (int)ConstContent.Images && !_deletedAttachmentIds.Contains(a.Id)) + _pendingAttImages.Count;
                                // At least one pending image was just added, so the "+" state
                                // cannot occur here.
                                _attachmentsView.SetImageNumber(0, 0, imagesCount.ToString(), Resource.Color.WhiteSmoke);
                                break;
                            }

                        // When the custom-steps list page returns, the chosen step is opened and
                        // no other work is done.
                        case RESULT_FROM_CUSTOM_STEP:
                            if (data.GetStringExtra("ReturnedPage") == nameof(ActivityCustomSteps))
                            {
                                OpenChosenCustomStep(data);
                                break;
                            }
                            // a custom step's save inserts the user's participation when there was none: the activity's notes go on that one
                            _myPartecipation ??= (await new ActivityDbRepoAsync(App.Storage.NewAsyncDbConnection(currentUserId))
                                .GetScheduledActivity(_activity.ScheduledActivityId, _activity.LocalScheduledActivityId)).Partecipations.FirstOrDefault(p => p.User.UserId == currentUserId);
                            // The inner try logs with its own message and rethrows, so the outer
                            // catch also reports the same exception.
                            try
                            {
                                var hasChildReference = data.GetBooleanExtra("HasChildReferenceWithModification", false);
                                var stepRenamed = data.GetBooleanExtra("StepRenamed", false);
                                var isNewStep = data.GetBooleanExtra("NewStep", false);
                                // A new step, a renamed step or changed child references make the
                                // screen recreate itself; the return also skips the transition
                                // handling.
                                if (hasChildReference || stepRenamed || isNewStep)
                                {
                                    // if so.. then recreate everything
                                    this.Recreate();
                                    return;
                                }

                                // The step is found by its title in _allStepsTitle, which gives
                                // the index into _listStepsCustomViews. A title that is not
                                // present gives -1, and the indexing below then throws into the
                                // catches.
                                var finalStepState = data.GetIntExtra("FinalStepState", 0);
                                var position = data.GetStringExtra("StepPosition");
                                var itemIndex = _allStepsTitle.IndexOf(position);

                                // GET IMAGE, update state icon
                                var myImage = data.GetByteArrayExtra("img");
                                SQLiteConnection dbCon = App.Storage.NewDbConnection(currentUserId);
                                var repoFinalState = new FinalStepStateDbRepo(dbCon);

                                var myState = repoFinalState.GetFinalStepStateById(finalStepState);
                                var useExtended = repoFinalState.UseExtendedImage();

                                // A positive icon resource id is used as it is; otherwise the
                                // generic custom-point icon is shown.
                                var icon = FinalStepStateIcon(myState, useExtended);

                                var imageStep = _listStepsCustomViews[itemIndex].FindViewById<ImageView>(Resource.Id.item_dialogcustom_img); // custom icon
                                if (icon > 0)
                                    imageStep.SetImageResource(icon);
                                else
                                    imageStep.SetImageResource(Resource.Drawable.ic_custompoint); // custom icon

                                var imagePlacemarket = _listStepsCustomViews[itemIndex].FindViewById<ImageView>(Resource.Id.item_dialogcustom_icon); // placemarket logo
                                // The placemarker bitmap is decoded from the "img" bytes only when
                                // more than one byte arrived; otherwise the default placemarker
                                // drawable is shown.
                                if (myImage != null && myImage.Length > 1)
                                {
                                    var myBitmap = BitmapFactory.DecodeByteArray(myImage, 0, myImage.Length);
                                    imagePlacemarket.SetImageBitmap(myBitmap);
                                }
                                else
                                {
                                    imagePlacemarket.SetImageResource(Resource.Drawable.placemarker_3); // placemarket logo
                                }

                                // RELOAD ATTACHMENT, and update image        
                                var attachmentRepo = new AttachmentDbRepo(dbCon);
                                // Reloading from the database brings _attachments up to date
                                // before the image counter is recomputed.
                                _attachments = attachmentRepo.GetScheduledActivityAttachments(_activity.ScheduledActivityId);
                                var allImages = _attachments.Count(a => a.ContentId == (int)ConstContent.Images && !_deletedAttachmentIds.Contains(a.Id)) + _pendingAttImages.Count;
                                _attachmentsView.SetImageNumber(0, 0, allImages.ToString(), Resource.Color.WhiteSmoke);
                            }
                            catch (System.Exception ex)
                            {
                                Logger.Logger.Default.Log(
                                    "Exception during return from CustomStep view",
                                    ex);
                                throw;
                            }

                            break;

                        // Reloads the spare parts this user used for this activity. RideId is -1
                        // when the activity has no ride, and the local id defaults to 0.
                        case RESULT_FROM_SPARE_PARTS:
                            var connection = App.Storage.NewDbConnection(currentUserId);
                            var sparePartsRepo = new SparePartDbRepo(connection);
                            _usedSparePart = sparePartsRepo.GetUsedSpareParts(new SparePartFilterToApply()
                            {
                                LocalScheduledActivityId = _activity.LocalScheduledActivityId.GetValueOrDefault(0),
                                ScheduledActivityId = _activity.ScheduledActivityId,
                                RideId = _activity.Ride?.RideId ?? -1,
                                SparePartFilterType = SparePartFilterType.ChosenByActivityId,
                                UserId = currentUserId
                            });
                            connection.Close();

                            // The tools counter in cell (0,3) is refreshed only for activities
                            // with a ride, showing the number of distinct tools or "+" at zero.
                            if (_activity.Ride != null)
                            {
                                var usedTools = sparePartsRepo.GetDistinctUsedTools(_usedSparePart);

                                if (usedTools == 0)
                                    _attachmentsView.SetImageNumber(0, 3, "+", Resource.Color.GrayDark);
                                else
                                    _attachmentsView.SetImageNumber(0, 3, usedTools.ToString(), Resource.Color.WhiteSmoke);

                            }

                            break;
                        // Both results carry a 1-based "step_num". Example: step_num 3 refreshes
                        // _stepViews[2] with _activity.Steps[2]. The value -1 means the extra is
                        // missing.
                        case RESULT_FROM_STEP_MODAL_POPUP:
                        case RESULT_UPDATE_STEP_IMAGE_FROM_DETAIL:
                            {
                                var next_step_num = data.GetIntExtra("step_num", -1);
                                if ((next_step_num != -1) && (_stepViews.Count >= next_step_num))
                                {
                                    var step = _stepViews[next_step_num - 1];

                                    // A step view without a Tag is left alone, and the early
                                    // return also skips the transition handling.
                                    if (step.View.Tag == null)
                                        return;

                                    var attachmentDbRepo = new AttachmentDbRepo(App.Storage.NewDbConnection(currentUserId));
                                    var currentStep = _activity.Steps[next_step_num - 1];

                                    UpdateStepImage(currentStep, attachmentDbRepo, step);

                                    // When the refresh leaves this view's Tag null, every other
                                    // step view that still has a Tag is refreshed with the same
                                    // repository.
                                    if (step.View.Tag == null)
                                    {
                                        for (int i = 0; i < _stepViews.Count; i++)
                                        {
                                            var itemToCheck = _stepViews[i];

                                            if (itemToCheck.View.Tag != null)
                                            {
                                                var stepToCheck = _activity.Steps[i];
                                                UpdateStepImage(stepToCheck, attachmentDbRepo, itemToCheck);
                                            }
                                        }
                                    }
                                }
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                // The log entry carries the request code, result code, intent and activity.
                AppServices.LogAndShow(this,
                                 ex,
                                 new Briteria.Logger.LogData(requestCode, resultCode, data, _activity));
            }

            // Animations and the return to the main menu are handled only when the intent carries
            // a data URI. The "Transition" extra picks the slide direction, and a "PreviousPage"
            // of MainMenu, compared without regard to case, goes back there.
            if (data != null && data.Data != null)
            {
                RRConstants.Transition transitionMode = (RRConstants.Transition)(data.GetIntExtra("Transition", 0));

                if (transitionMode == RRConstants.Transition.RightToLeft)
                    OverridePendingTransition(Resource.Animation.trans_right_in, Resource.Animation.trans_right_out);
                else if (transitionMode == RRConstants.Transition.LeftToRight)
                    OverridePendingTransition(Resource.Animation.trans_left_in, Resource.Animation.trans_left_out);

                if (String.Equals(data.GetStringExtra("PreviousPage"), "MainMenu", StringComparison.InvariantCultureIgnoreCase))
                {
                    OnBack("MainMenu");
                }
            }
            else
            {
                // Without a data URI, returns from the attachment, custom-step and spare-parts
                // pages still slide in from the left.
                if (requestCode == RESULT_FROM_ACTIVITY_ATTACHMENT || requestCode == RESULT_FROM_CUSTOM_STEP || requestCode == RESULT_FROM_SPARE_PARTS)
                    OverridePendingTransition(Resource.Animation.trans_left_in, Resource.Animation.trans_left_out);
            }
        }

        /// <summary>
        /// Returns the current user's state for the step, looked up by LocalStepId when the step
        /// has one and by StepId otherwise, and inserts it when it is missing. The lock makes the
        /// check and the insert one unit for everyone locking _lockMyStepState, so one user and
        /// step get one state. Any exception is logged and gives null, which callers handle with a
        /// toast.
        /// </summary>
        ActivityStepStateEx GetOrInsertStepState(ActivityStepEx step, int userId, ActivityDbRepo activityDbRepo)
        {
            try
            {
                ActivityStepStateEx stepState = null;
                lock (_lockMyStepState)
                {
                    // check is already present in _myStepStates
                    stepState = step.LocalStepId.HasValue ?
                        _myStepStates.FirstOrDefault(s => s.User.UserId == userId &&
                                                           s.LocalStepId == step.LocalStepId) :
                        _myStepStates.FirstOrDefault(s => s.User.UserId == userId &&
                                                           s.StepId == step.StepId);
                    if (stepState == null)
                    {
                        stepState = activityDbRepo.InsertStepStateFromApp(step, userId);
                        // The inserted state is added to the cache so that later calls find it
                        // instead of inserting again.
                        _myStepStates.Add(stepState);
                    }

                    return stepState;
                }
            }
            catch (SQLite.SQLiteException sqliteExc)
            {
                Logger.Logger.Default.Log("Insert step sqlite exception", sqliteExc);
            }
            catch (System.Exception exc)
            {
                Logger.Logger.Default.Log("Insert step exception", exc);
            }

            return null;
        }

        /// <summary>
        /// Back saves the pending changes before navigating away and consumes the key; all other
        /// keys go to the base handler.
        /// </summary>
        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                SaveChanges();
                OnBack(null);
            }
            else
                return base.OnKeyDown(keyCode, e);

            return true;
        }

        /// <summary>
        /// Each touch goes to the gesture detector first; when it reports the event as handled, the
        /// views never receive it. Until the detector exists, touches pass straight through.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            if (_gestureDetector != null)
            {
                if (_gestureDetector.OnTouchEvent(e))
                    return true;
            }

            return base.DispatchTouchEvent(e);
        }

        /// <summary>
        /// Consumes any touch that no view handled.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            return true;
        }

        /// <summary>
        /// The listener methods below return fixed values and do no other work; what they return is
        /// what the detector reports back to DispatchTouchEvent.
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
    }
}
