/*
 * Builds the execution page for one scheduled activity when the Android activity is created. It
 * reads an activity id list, a parallel list of local ids and a position from the launching
 * Intent. It then loads the activity, the user, attachments and used spare parts through async and
 * sync repositories on per-user DB connections. Views are appended to layout_content in a fixed
 * order: title, ride and priority rows, a details button, other users' notes, the user's own note,
 * then either custom step rows built from an XML activity definition or checkbox step rows,
 * followed by travel/expenses, signature, an attachments table and finish/pause buttons. Most
 * controls open another page with StartActivityForResult and a RESULT_FROM_* code, passing data as
 * Intent extras that are often XML-serialized through Storage.SerDes. A non-cancelable wait dialog
 * and the _busy flag cover the whole load and are cleared in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Briteria.Common;
using PluginFingerprint = Plugin.Fingerprint;
using Android.Views;
using rides.protocol;
using Android.Content.PM;
using static Android.Views.GestureDetector;
using static Android.Views.View;
using Briteria.Storage.Repositories;
using static Android.App.DatePickerDialog;
using Briteria.Storage.Entities;
using System.Xml.Serialization;
using static Android.Widget.TimePicker;
using Briteria.UIEntities.Entities;
using Briteria.UIEntities.Enums;
using Briteria.UIEntities.Entities.Enum;
using rides.step.def;
using Briteria.Storage;
using Newtonsoft.Json;
using Android.Content;
using Android.Graphics;
using System.Globalization;
using AttachmentDbRepoAsync = Briteria.Storage.Repositories.AttachmentDbRepoAsync;
using Briteria.UserInterface;
using Briteria.UserInterface.Utils;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Datastore;
using static Briteria.UserInterface.UserControls.UGen_TableButtons;
using AndroidX.Core.Content;

namespace Briteria.UserInterface.Pages
{
    partial class ActivityExecute : UActivity, IOnGestureListener
    {

        /// <summary>
        /// Runs as async void: the part before the first await (base.OnCreate, SetContentView, the
        /// wait dialog) completes before OnCreate returns to Android, and the rest resumes after
        /// each awaited query. Exceptions inside the try are caught below and end the page with
        /// Finish. An early return when the activity can't be loaded skips the _init = false at the
        /// very end.
        /// </summary>
        protected override async void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)Application).CurrentActivity = this;
            // Declared outside the try so the finally block can dismiss the wait dialog on every
            // exit path, including the early returns and the catch.
            AlertDialog dialog = null;
            try
            {
                // base.OnCreate runs first, before any await, as Android expects from an OnCreate
                // override.
                base.OnCreate(bundle);
                // Installs a VM policy built with no options, which replaces any previous
                // StrictMode VM policy with one that enables no detections.
                StrictMode.SetVmPolicy(new StrictMode.VmPolicy.Builder().Build());
                SetContentView(Resource.Layout.activity_activityexecute);
                // _busy stays true for the whole load and is reset in finally, so it marks the
                // page as still being built.
                _busy = true;
                // Non-cancelable progress dialog shown while data is read. Its message is later
                // overwritten with per-step progress in the custom step loop.
                dialog = new AlertDialog.Builder(this).SetTitle(AppResources.Msg_Generic_please_wait).SetCancelable(false).
                    SetMessage(AppResources.Msg_Generic_querying_data_from_DB).Show();
                var userId = AppSettings.CurrentUser.UserId;
                // One async connection for the current user is shared by the five async
                // repositories below. A separate sync connection is opened later for the
                // repositories that are called without await.
                var dbAsync = App.Storage.NewAsyncDbConnection(userId);
                var actDbRepoAsync = new ActivityDbRepoAsync(dbAsync);
                var dbDataRepo = new ActivityDataDbRepoAsync(dbAsync);
                var dbAttachRepo = new AttachmentDbRepoAsync(dbAsync);
                var dbDataXMLRepo = new ActivityDataXMLDbRepoAsync(dbAsync);
                var dbStepListRepo = new StepListDbRepoAsync(dbAsync);
                // GetInfo loads the user record. When it is found, the display name is first name,
                // a space, then last name; otherwise _userName is left untouched.
                var user = await GetInfo(dbAsync);
                if (user != null)
                    _userName = user.FirstName + " " + user.LastName;
                // isGuest is read once and drives several later choices: hidden custom step edit
                // buttons, disabled step checkboxes, measurement input and note buttons, and no
                // travel/expenses or finish/pause controls.
                var isGuest = AppSettings.CurrentUser.IsGuest;

                // The launching page passes a list of activity ids, a parallel list of local ids
                // and the index of the one to open; the position defaults to 0 when missing. A
                // missing id array makes the indexing below throw, which the outer catch turns
                // into an error toast and Finish.
                _currentPosition = Intent.GetIntExtra("ActivityListPosition", 0);
                _activityIds = Intent.GetIntArrayExtra("ActivityListIds");
                _activityLocalIds = Intent.GetStringArrayExtra("ActivityListLocalIds");

                //Get the current ScheduledActivity from the DB.
                int? localScheduledActivityId = null;
                // A negative server id means the activity is looked up by its local id as well.
                // The local id travels as a string: empty maps to null, and any other value goes
                // through Convert.ToInt32, so a non-numeric string ends in the outer catch.
                // Example: ids [-1] and local ids ["17"] give localScheduledActivityId 17.
                if (_activityIds[_currentPosition] < 0)
                {
                    localScheduledActivityId = string.IsNullOrEmpty(_activityLocalIds[_currentPosition]) ? (int?)null : Convert.ToInt32(_activityLocalIds[_currentPosition]);
                }
                // The returned object's Partecipations, StepStates, Steps, Ride and Category are
                // all read further down, so everything after this line depends on it being
                // non-null.
                _activity = await actDbRepoAsync.GetScheduledActivity(_activityIds[_currentPosition], localScheduledActivityId, true);

                // A null result shows the updating-activities toast and closes the page. Returning
                // here still runs the finally block but skips setting _init.
                if (_activity == null)
                {
                    Toast.MakeText(this, AppResources.Msg_Generic_updating_activities, ToastLength.Short).Show();
                    Finish();
                    return;
                }
                List<DB_ActivityData> act_data = null;

                // The breadcrumb path comes from the caller. A missing extra makes ToList throw,
                // and the outer catch then closes the page. The same extra is re-read inside the
                // click handlers below and forwarded to each child page.
                var titlePath = Intent.GetStringArrayListExtra("ActivityExecutePath");
                var title = titlePath.ToList();

                // Copies the caller's changed flag into _activityStateChanged, defaulting to
                // false.
                _activityStateChanged = Intent.GetBooleanExtra("ActivityChanged", false);

                // Init receives the title list before its last element is rewritten below;
                // SetPageTitle then receives the rewritten list.
                Init(title);
                Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
                RequestedOrientation = ScreenOrientation.Portrait;
                // With more than one activity in the list, the last title element gets a position
                // counter and the id. For example, "Checks" at position 1 of 3 with id 42 becomes
                // "Checks 2/3 Id: 42"; a single activity gets only "Checks Id: 42".
                if (_activityIds.Length > 1)
                {
                    title[title.Count - 1] = string.Format("{0} {1}/{2} Id: {3}", title[title.Count - 1], _currentPosition + 1, _activityIds.Length, _activity.ScheduledActivityId);
                    // Swipe navigation is wired only for multi-activity lists, and only when the
                    // caller did not set DisableOnFling. The details page opened from this page is
                    // launched with DisableOnFling set to true.
                    if (!Intent.GetBooleanExtra("DisableOnFling", false))
                    {
                        _gestureDetector = new GestureDetector(this, new SwipeListener(this));
                    }
                }
                else
                {
                    title[title.Count - 1] = string.Format("{0} Id: {1}", title[title.Count - 1], _activity.ScheduledActivityId);
                }
                SetPageTitle(title);

                // Synchronous connection for the current user, used by the attachment, spare part
                // and final step state repositories that are called without await.
                var dbSync = App.Storage.NewDbConnection(userId);
                var dbAttRepo = new AttachmentDbRepo(dbSync);
                var dbSparePartsRepo = new SparePartDbRepo(dbSync);
                if (_activity == null)
                {
                    Toast.MakeText(this, AppResources.Msg_Generic_updating_activities, ToastLength.Short).Show();
                    Finish();
                    return;
                }
                
                // _myPartecipation is null when the current user has no participation; later code
                // reads it with ?. or checks it before use. Step states are split by UserId into
                // the current user's and everyone else's.
                _myPartecipation = _activity.Partecipations.FirstOrDefault(p => p.User.UserId == userId);
                _myStepStates = _activity.StepStates.Where(s => s.User.UserId == userId).ToList();
                _otherStepStates = _activity.StepStates.Where(s => s.User.UserId != userId).ToList();
                // Attachments are read once here. The badge counts in the attachments table near
                // the end are computed from this list.
                _attachments = dbAttRepo.GetScheduledActivityAttachments(_activity.ScheduledActivityId);

                //GESTIONE MATERIALI UTENTE.
                var filterToApply = new SparePartFilterToApply()
                {
                    LocalScheduledActivityId = _activity.LocalScheduledActivityId ?? 0,
                    ScheduledActivityId = _activity.ScheduledActivityId,
                    RideId = _activity.Ride?.RideId ?? -1,
                    SparePartFilterType = SparePartFilterType.Executed,
                    UserId = userId
                };
                // The filter falls back to 0 for a missing local id and -1 for a missing ride, and
                // selects Executed spare parts for this user. The result also feeds the spare
                // parts badge count near the end.
                _usedSparePart = dbSparePartsRepo.GetUsedSpareParts(filterToApply);




                // Shared layout params (full width, content height), reused for most sections
                // appended to layout_content.
                var pageLayoutParams = new LinearLayout.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent,
                    ViewGroup.LayoutParams.WrapContent);

                var titleView = new UGen_TableTextView(ApplicationContext);
                // layout_content stays invisible while rows are appended and is made visible only
                // after the last section is added, so a partly built page is not shown.
                FindViewById<LinearLayout>(Resource.Id.layout_content).Visibility = ViewStates.Invisible;
                titleView.Init(FindViewById<LinearLayout>(Resource.Id.layout_content), true);
                titleView.SetTableSize(1, 1, false);
                titleView.SetElement(0, 0, AppResources.ActivitiesDetail_title, _activity.ScheduledName);
                titleView.SetTextBold(0, 0, true, true);
                // The separator position is three eighths of WidthScreen; for example, a
                // WidthScreen of 1080 gives 405. The same value is used for the ride, priority and
                // notes rows.
                titleView.SetSeparatorSize(1.0, 3 * WidthScreen / 8f);
                titleView.SetBodyLongClick(0, 0);
                // Long-pressing the title body opens the step edit popup for this title view.
                titleView.OnBodyLongClick += (o, s) => ShowUserPopupForEditStep(titleView);


                var rideView = new UGen_TableTextView(ApplicationContext);
                rideView.Init(FindViewById<LinearLayout>(Resource.Id.layout_content), true);
                rideView.SetTableSize(1, 1, false);
                // The row starts with a combined ride/category label and an empty value. It is
                // overwritten with the ride name when a ride exists, otherwise with the category
                // description, and keeps the empty value when both are null.
                rideView.SetElement(0, 0, AppResources.ActivitiesDetail_category_ride, string.Empty);
                if (_activity.Ride != null)
                {
                    rideView.SetElement(0, 0, AppResources.ActivitiesDetail_ride, _activity.Ride.Name);
                }
                else if (_activity.Category != null)
                {
                    rideView.SetElement(0, 0, AppResources.ActivitiesDetail_category, _activity.Category.Description);
                }
                rideView.SetTextBold(0, 0, true, true);
                rideView.SetSeparatorSize(1.0, 3 * WidthScreen / 8f);

                var priorityView = new UGen_TableCheckBox(ApplicationContext);
                priorityView.Init(FindViewById<LinearLayout>(Resource.Id.layout_content), true);
                priorityView.SetTableSize(1, 1, false);
                // Draws a priority dot: a 128 dp square ARGB bitmap with a circle of radius 64 dp
                // centred at (64 dp, 64 dp), so the circle touches all four edges. Its colour
                // comes from GetColorPriority for the urgency code.
                Bitmap bitmap = Bitmap.CreateBitmap(PlatformHelper.ConvertDpToPixel(128, this), PlatformHelper.ConvertDpToPixel(128, this), Bitmap.Config.Argb8888);
                Paint paint = new Paint { AntiAlias = true, Color = GetColorPriority(_activity.UrgencyCode) };
                Canvas canvas = new Canvas(bitmap);
                var rad = PlatformHelper.ConvertDpToPixel(64, this);
                canvas.DrawCircle(rad, rad, rad, paint);
                var priorityText = GetLocalizedPriority(_activity.UrgencyCode);
                // A space is appended to the localized priority text before it is placed next to
                // the dot bitmap.
                priorityView.SetElement(0, 0, AppResources.ActivitiesDetail_priority, priorityText + " ", bitmap, null);
                priorityView.SetTextBold(0, 0, true, true);
                priorityView.SetSeparatorSize(1.0, 3 * WidthScreen / 8f);

                var activityDetailParams = new LinearLayout.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent,
                    ViewGroup.LayoutParams.WrapContent);
                // The details button alone gets a 4 dp left margin and therefore uses its own
                // params instead of pageLayoutParams.
                activityDetailParams.SetMargins(ConvertDpToPixels(4), 0, 0, 0);
                var activityDetailsView = new UGen_ListItemButton(this);
                //Create a button for the activity details
                activityDetailsView.Init(FindViewById<LinearLayout>(Resource.Id.layout_content), false);
                activityDetailsView.SetImageArrow(Resource.Drawable.right_arrow);
                activityDetailsView.Set(null, AppResources.ActivitiesExecute_activity_details, true);
                activityDetailsView.SetTextBold(true, true);
                activityDetailsView.SetSeparatorSize(0.0, 0.0);
                activityDetailsView.SetBorder(0, 0, 0, 0.5);
                var activityDetailsViewLayout = (LinearLayout)activityDetailsView.View;
                // _allStepsTitle is created empty here and filled with one key per custom step row
                // further down. The click handler reads it at click time, so it forwards every key
                // added during the load. When custom steps are not used, it stays empty.
                _allStepsTitle = new List<string>();
                activityDetailsViewLayout.Click += (sender, arg) =>
                {
                    // Opens the details page for this activity only: a one-element id list at
                    // position 0, swipe disabled and no execute button. The local id goes out as a
                    // string, empty when absent, matching how this page parses it at start-up.
                    Intent intent = new Intent(this, typeof(ActivityDetails));
                    intent.PutStringArrayListExtra("ActivityDetailsPath", Intent.GetStringArrayListExtra("ActivityExecutePath"));
                    intent.PutExtra("DisableOnFling", true);
                    intent.PutExtra("ActivityListIds", new int[] { _activity.ScheduledActivityId });
                    intent.PutExtra("ActivityListLocalIds", new string[] { _activity.LocalScheduledActivityId.HasValue ? _activity.LocalScheduledActivityId.Value.ToString() : "" });
                    intent.PutExtra("ActivityListPosition", 0);
                    intent.PutExtra("ActivityDetailsUseExecuteButton", false);
                    intent.PutStringArrayListExtra("AllStepsTitle", _allStepsTitle);
                    intent.PutExtra("PreviousPage", "ActivityExecute");
                    // Uses request code 0, which is distinct from the named RESULT_FROM_* codes
                    // used by the other child pages.
                    StartActivityForResult(intent, 0);
                    OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left); ;
                };
                FindViewById<LinearLayout>(Resource.Id.layout_content).AddView(activityDetailsView.View, activityDetailParams);

                // Collects notes from other users' participations, skipping empty ones. The table
                // gets one header row plus one row per note, so three notes make a 4 x 1 table;
                // with no notes the section is not added at all.
                var partecipations = _activity.Partecipations.Where(p => p.User.UserId != AppSettings.CurrentUser.UserId && !string.IsNullOrEmpty(p.Note)).ToList();
                var previousNotesView = new UGen_TableTextView(ApplicationContext);
                if (partecipations.Count > 0)
                {
                    previousNotesView.Init(FindViewById<LinearLayout>(Resource.Id.layout_content), false);
                    previousNotesView.SetTableSize(partecipations.Count + 1, 1, true);
                    previousNotesView.SetSeparatorSize(1.0, 3 * WidthScreen / 8f);
                    previousNotesView.SetTextBold(0, 0, true, true);
                    previousNotesView.SetElement(0, 0, AppResources.ActivitiesExecute_previous_note, null);
                    // Dates are converted to local time and formatted with the app resource
                    // culture, or with the invariant culture when none is set. Each row title
                    // reads first name, last name, a dash and that date.
                    var cultureInfo = AppResources.Culture ?? CultureInfo.InvariantCulture;
                    for (int j = 0; j < partecipations.Count; j++)
                    {
                        var partecipant = partecipations[j];
                        previousNotesView.SetTextStyleTitle(j + 1, 0, Resource.Style.Base_TextAppearance_AppCompat_Small);
                        previousNotesView.SetTextBold(j + 1, 0, true, true);
                        previousNotesView.SetElement(j + 1, 0, string.Format("{0} {1} - {2}", partecipant.User.FirstName, partecipant.User.LastName, partecipant.Date.ToLocalTime().ToString(cultureInfo)), partecipant.Note);
                    }
                    FindViewById<LinearLayout>(Resource.Id.layout_content).AddView(previousNotesView.View, pageLayoutParams);
                }
                _myNotesView = new UGen_EditText(ApplicationContext);
                _myNotesView.Init(FindViewById<LinearLayout>(Resource.Id.layout_content), false);
                _myNotesView.SetTextBold(true, true);
                // Pre-filled with the current user's own participation note, or left empty when
                // the user has no participation.
                _myNotesView.Set(AppResources.ActivitiesExecute_add_notes, AppResources.ActivitiesExecute_notes_wmk, _myPartecipation?.Note);
                _myNotesView.SetSeparatorSize(1.0, 3 * WidthScreen / 8f);
                _myNotesView.SetBodySingleLine(false);

                var notesViewBody = _myNotesView.View.FindViewById<EditText>(Resource.Id.table_txtview_body);
                // Setting InputType to Null keeps the soft keyboard from editing the field in
                // place. Tapping it opens EditTextPage instead, whose result comes back under
                // RESULT_FROM_EDIT_NOTE.
                notesViewBody.InputType = Android.Text.InputTypes.Null;
                notesViewBody.Click += (sender, arg) =>
                {
                    Intent intent = new Intent(this, typeof(EditTextPage));
                    intent.PutStringArrayListExtra("EditTextPage_Path", Intent.GetStringArrayListExtra("ActivityExecutePath"));
                    intent.PutExtra("EditTextPage_Title", _myNotesView.GetTitle());
                    intent.PutExtra("EditTextPage_Subtitle", string.Empty);
                    intent.PutExtra("EditTextPage_BodyHint", _myNotesView.GetHint());
                    intent.PutExtra("EditTextPage_BodyText", _myNotesView.GetBody());
                    intent.PutExtra("PreviousPage", "ActivityExecute");
                    // Every participation is serialized to an XML string because the list travels
                    // as string extras. EditTextPage receives these together with the notes view's
                    // current title, hint and body.
                    var partecipationsXml = new List<string>();
                    foreach (var p in _activity.Partecipations)
                    {
                        string OutputStr = Storage.SerDes.ObjectToXmlString(p);
                        partecipationsXml.Add(OutputStr);
                    }
                    intent.PutStringArrayListExtra("EditTextPage_Partecipations", partecipationsXml);
                    StartActivityForResult(intent, RESULT_FROM_EDIT_NOTE);
                    OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left); ;
                };

                FindViewById<LinearLayout>(Resource.Id.layout_content).AddView(_myNotesView.View, pageLayoutParams);

                var executeDetailsLinearLayout = FindViewById<LinearLayout>(Resource.Id.layout_content);
                //LISTA STEP PERSONALIZZATI
                _isCustom = false;
                // Custom steps are attempted only when the setting is on. _isCustom starts false
                // and becomes true only once XML data is found, and that flag decides whether the
                // checkbox step list further down is built.
                if (AppSettings.CustomStepsEnabled)
                {
                    // Failures in this block show the exception message as a toast, and the load
                    // then continues with the sections after it. If the failure happens after
                    // _isCustom was set, the checkbox list is skipped as well.
                    try
                    {
                        var inflater = LayoutInflater.From(ApplicationContext);
                        // The to-be-performed title is inflated and added before the XML lookup,
                        // so it appears even when no custom data exists.
                        var stepTitleView = inflater.Inflate(Resource.Layout.step_title, null);
                        executeDetailsLinearLayout.AddView(stepTitleView, pageLayoutParams);
                        var toBePerformedTitle = stepTitleView.FindViewById<TextView>(Resource.Id.rd_myarchivestep_steptitle);
                        toBePerformedTitle.Text = AppResources.ActivitiesExecute_to_be_performed;
                        var color = Color.ParseColor("#CF4500");
                        toBePerformedTitle.SetTextColor(color);
                        // Null XML data means the activity has no custom definition, and the page
                        // then falls back to the checkbox steps.
                        var result = await  UILockManager.Execute(dbDataXMLRepo.GetXMLData(_activity.ScheduledActivityId));
                        var finalRepo = new FinalStepStateDbRepo(dbSync);
                        // useExtendedResult chooses the icon set for final step states. It is also
                        // forwarded to every custom step page opened from this list.
                        var useExtendedResult = finalRepo.UseExtendedImage();
                        if (result != null)
                        {
                            _isCustom = true;
                            var customStepList = await UILockManager.Execute(dbStepListRepo.GetCustomStepList(_activity.ScheduledActivityId));
                            // The XML definition is deserialized into an ActivityDef and stored in
                            // Globals.ActivityDefClass. The loops below read steps from that
                            // shared global rather than from the local variable.
                            ActivityDef activityDef = Storage.SerDes.XmlStringToObject<ActivityDef>(result.XMLfile, out _, typeof(ActivityDef));
                            Globals.ActivityDefClass = activityDef;
                            // Any custom step entry without a title triggers a warning dialog
                            // whose only button dismisses it. Building continues regardless.
                            if (customStepList.Any(s => string.IsNullOrEmpty(s.StepTitle)))
                            {
                                AlertDialog alertDialog;
                                alertDialog = new AlertDialog.Builder(this).Create();
                                alertDialog.SetTitle(AppResources.Msg_Generic_warning);
                                alertDialog.SetMessage(AppResources.Popup_CustomStep_StepNameEmptyAlert);
                                alertDialog.SetCancelable(false);
                                alertDialog.SetButton((int)DialogButtonType.Neutral, AppResources.ButtonGeneric_ok, (EventHandler<DialogClickEventArgs>)((sender, args) =>
                                {
                                    alertDialog.Dismiss();
                                }));
                                alertDialog.Show();
                            }

                            //INIZIO 2022-07-25 IMMAGINI FINALI
                            var custom_fields = new List<string>();
                            // Collects the distinct names of fields marked ShownImage across all
                            // steps. For example, steps with fields {photo} and {photo, sign} give
                            // [photo, sign]. These names are passed to GetFinalImage together with
                            // the activity id.
                            foreach (StepDef sd in Globals.ActivityDefClass.StepList)
                            {
                                foreach (FieldDef fd in sd.Fields.Where(x => x.ShownImage))
                                {
                                    if (!custom_fields.Contains(fd.Name))
                                    {
                                        custom_fields.Add(fd.Name);
                                    }
                                }
                            }
                            // act_data is matched by step name below, both for thumbnail lookups
                            // and for the final state icons.
                            act_data = await dbDataRepo.GetFinalImage(_activity.ScheduledActivityId, custom_fields);
                            //FINE 2022-07-25 IMMAGINI FINALI
                            _listStepsCustomViews = new List<View>();
                            // count numbers the rows and advances for list entries and single
                            // steps alike, but only single-step titles print it. Example: a list
                            // step with two entries followed by a single step labels that step
                            // "3)".
                            int count = 1;
                            // Each custom row and header gets 10 dp margins on the left, right and
                            // top.
                            var pixels = GuiHelper.ConvertDpToPixels(executeDetailsLinearLayout, 10);
                            var customLayoutParams = new LinearLayout.LayoutParams(
                                                    ViewGroup.LayoutParams.MatchParent,
                                                    ViewGroup.LayoutParams.WrapContent)
                            {
                                LeftMargin = pixels,
                                RightMargin = pixels,
                                TopMargin = pixels
                            };
                            // Steps are walked in ascending Order. For each step, its rows are the
                            // custom entries with the same step name, sorted by StepIndex.
                            foreach (var item in Globals.ActivityDefClass.StepList.OrderBy(o => o.Order).ToList())
                            {
                                var customStepListByStepname = customStepList.Where(o => o.StepName == item.Name).OrderBy(o => o.StepIndex).ToList();
                                // A step is shown when it has entries or is not a list type.
                                // List-type steps without entries produce no header and no row.
                                if (customStepListByStepname.Any() || item.StepType != StepType.List)
                                {
                                    bool addListHeader = true;
                                    // Progress counts num_step, incremented once per entry,
                                    // against the total number of custom entries across all steps.
                                    max_step = customStepList.Count;
                                    if (customStepListByStepname.Any())
                                    {
                                        foreach (var item1 in customStepListByStepname)
                                        {
                                            num_step++;
                                            // The localized progress template goes through
                                            // GuiHelper.ReplaceSpecialCharacters and is formatted
                                            // with num_step and max_step. The dialog message is
                                            // rewritten and Show is called for every entry.
                                            dialog.SetMessage(string.Format(GuiHelper.ReplaceSpecialCharacters(AppResources.Msg_ActivityExecute_query_data_in_progress), num_step, max_step));
                                            dialog.Show();
                                            //LIST HEADER START
                                            if (item.StepType == StepType.List)
                                            {
                                                //The header will be shown only if the list is not empty
                                                if (addListHeader)
                                                {
                                                    var newUI = true;
                                                    if (newUI)
                                                    {
                                                        //new user interface.
                                                        var listSize = customStepListByStepname.Count;

                                                        // The header shows the entry count, with "item"
                                                        // wording for one entry and "items" otherwise, plus
                                                        // the step name. It is added once per list step
                                                        // because addListHeader is cleared after the first
                                                        // entry.
                                                        var myCustomStepHeader = inflater.Inflate(Resource.Layout.customstep_header, null);
                                                        executeDetailsLinearLayout.AddView(myCustomStepHeader, customLayoutParams);
                                                        myCustomStepHeader.FindViewById<TextView>(Resource.Id.customstep_header_items_not_shown).Text = (listSize > 1 ? AppResources.ActivityCustomStep_items : AppResources.ActivityCustomStep_item);
                                                        myCustomStepHeader.FindViewById<TextView>(Resource.Id.customstep_header_number_of_items).Text = listSize.ToString();
                                                        myCustomStepHeader.FindViewById<TextView>(Resource.Id.customstep_header_stepname).Text = item1.StepName;
                                                        var customStepHeaderView = (View) myCustomStepHeader.FindViewById<Button>(Resource.Id.customstep_header_btnEditValue);
                                                        // Guests do not get the edit button. For everyone
                                                        // else, it opens the custom step page for this step
                                                        // name with RESULT_FROM_CUSTOM_STEP.
                                                        customStepHeaderView.Visibility = (isGuest) ? ViewStates.Gone : ViewStates.Visible;
                                                        customStepHeaderView.Click += (arg1, sender) =>
                                                        {
                                                            var intent = new Intent(this, typeof(ActivityCustomSteps));
                                                            intent.PutExtra("SchedActivityId", _activity.ScheduledActivityId);
                                                            intent.PutStringArrayListExtra("ActivityDetailsPath", Intent.GetStringArrayListExtra("ActivityExecutePath"));
                                                            intent.PutExtra("StepName", item1.StepName);
                                                            intent.PutExtra("ExtendedResult", useExtendedResult);
                                                            intent.PutExtra("PreviousPage", "ActivityExecute");
                                                            StartActivityForResult(intent, RESULT_FROM_CUSTOM_STEP);
                                                            OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left);
                                                        };
                                                    }
                                                    else
                                                    {
                                                        var listItemHeaderView = new UGen_ListItemButton(this);
                                                        listItemHeaderView.Init(executeDetailsLinearLayout, false);
                                                        if (!isGuest)
                                                        {
                                                            listItemHeaderView.SetImageArrow(Resource.Drawable.magicpen);
                                                        }
                                                        listItemHeaderView.Set(null, $"{item1.StepName} [{customStepListByStepname.Count()}]", true);
                                                        listItemHeaderView.SetTextBold(true, true);
                                                        listItemHeaderView.SetSeparatorSize(0.0, 0.0);
                                                        var listItemHeaderViewLayout = (LinearLayout)listItemHeaderView.View;
                                                        listItemHeaderViewLayout.Click += (arg1, sender) =>
                                                        {
                                                            var intent = new Intent(this, typeof(ActivityCustomSteps));
                                                            intent.PutExtra("SchedActivityId", _activity.ScheduledActivityId);
                                                            intent.PutStringArrayListExtra("ActivityDetailsPath", Intent.GetStringArrayListExtra("ActivityExecutePath"));
                                                            intent.PutExtra("StepName", item1.StepName);
                                                            intent.PutExtra("ExtendedResult", useExtendedResult);
                                                            intent.PutExtra("PreviousPage", "ActivityExecute");
                                                            StartActivityForResult(intent, RESULT_FROM_CUSTOM_STEP);
                                                            OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left); ;
                                                        };
                                                        executeDetailsLinearLayout.AddView(listItemHeaderView.View, pageLayoutParams);
                                                    }
                                                    addListHeader = false;
                                                }
                                            }
                                            //LIST HEADER END
                                            var stepListItem = inflater.Inflate(Resource.Layout.step_list_item, null);
                                            // Each entry gets its own step_list_item row with the
                                            // entry's title, and the row view is also kept in
                                            // _listStepsCustomViews.
                                            executeDetailsLinearLayout.AddView(stepListItem, customLayoutParams);
                                            var stepTitle = stepListItem.FindViewById<TextView>(Resource.Id.customstepitem_steptitle);
                                            stepTitle.Text = item1.StepTitle;
                                            var stepImage = stepListItem.FindViewById<ImageView>(Resource.Id.customstepitem_stepimage);
                                            var stepResultImage = stepListItem.FindViewById<ImageView>(Resource.Id.customstepitem_stepresultimage);

                                            // The UI key for this entry goes into _allStepsTitle,
                                            // which the details button forwards.
                                            _allStepsTitle.Add(GetStepUiKey(item1));
                                            bool changeImage = false;
                                            // The step logo starts as the default image. It may be
                                            // replaced by the thumbnail of the first ShownImage
                                            // image field (lowest Order). If no thumbnail is
                                            // found, it becomes a sign or coin icon when the step
                                            // name contains "signature" or "expense" in any letter
                                            // case.
                                            stepImage.SetImageResource(Resource.Drawable.thunder_logo_ev);
                                            var img = item.Fields.Where(x => x.Type == TypeDef.Image && x.ShownImage)
                                                                      .OrderBy(x => x.Order)
                                                                      .FirstOrDefault();
                                            if (img != null)
                                            {
                                                // The data row is the first one for this step's
                                                // name, so all entries of a list step look up the
                                                // attachment with the same AttachmentId (0 when
                                                // null) while passing their own StepIndex. A
                                                // thumbnail is used only when the attachment exists
                                                // and has a non-empty ThumbFilePath.
                                                var entitydata = act_data.FirstOrDefault(j => j.StepName == item.Name);
                                                DB_Attachment att = null;
                                                if (entitydata != null)
                                                    att = await dbAttachRepo.GetLocalAttachmentByAttachmentId(item1.StepName, img.Name, item1.StepIndex, _activity.ScheduledActivityId, entitydata.AttachmentId ?? 0);

                                                if (att != null && !string.IsNullOrEmpty(att.ThumbFilePath))
                                                {
                                                    stepImage.SetImageURI(Android.Net.Uri.Parse(att.ThumbFilePath));
                                                    changeImage = true;
                                                }
                                            }

                                            // The result icon comes from the final state whose id
                                            // is the row's ValueInt32 (0 when null). With no row,
                                            // or with an icon id that is not positive, the
                                            // not-executed icon is shown.
                                            var stateData = act_data.FirstOrDefault(j => j.StepName == item1.StepName);
                                            var finalImg = 0;
                                            if (stateData != null)
                                            {
                                                var valueInt32 = stateData.ValueInt32 ?? 0;
                                                var state = finalRepo.GetFinalStepStateById(valueInt32);
                                                finalImg = FinalStepStateIcon(state, useExtendedResult);
                                            }

                                            if (finalImg > 0)
                                                stepResultImage.SetImageResource(finalImg);
                                            else
                                                stepResultImage.SetImageResource(Resource.Drawable.task_resize_not_execute);

                                            if (!changeImage)
                                            {
                                                if (item.Name.ToLower().Contains("signature"))
                                                    stepImage.SetImageResource(Resource.Drawable.sign);
                                                else
                                                if (item.Name.ToLower().Contains("expense"))
                                                    stepImage.SetImageResource(Resource.Drawable.coin);
                                            }

                                            var listItemViewField = stepTitle;

                                            // The title and the logo both open the custom step
                                            // page for item1.StepName. Each foreach iteration has
                                            // its own item1, so every handler keeps its own step
                                            // name.
                                            listItemViewField.Click += (arg1, sender) =>
                                            {
                                                var intent = new Intent(this, typeof(ActivityCustomSteps));
                                                intent.PutExtra("SchedActivityId", _activity.ScheduledActivityId);
                                                intent.PutStringArrayListExtra("ActivityDetailsPath", Intent.GetStringArrayListExtra("ActivityExecutePath"));
                                                intent.PutExtra("StepName", item1.StepName);
                                                intent.PutExtra("ExtendedResult", useExtendedResult);
                                                intent.PutExtra("PreviousPage", "ActivityExecute");
                                                StartActivityForResult(intent, RESULT_FROM_CUSTOM_STEP);
                                                OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left); ;
                                            };

                                            stepImage.Click += (arg1, sender) =>
                                            {
                                                var intent = new Intent(this, typeof(ActivityCustomSteps));
                                                intent.PutExtra("SchedActivityId", _activity.ScheduledActivityId);
                                                intent.PutStringArrayListExtra("ActivityDetailsPath", Intent.GetStringArrayListExtra("ActivityExecutePath"));
                                                intent.PutExtra("StepName", item1.StepName);
                                                intent.PutExtra("ExtendedResult", useExtendedResult);
                                                intent.PutExtra("PreviousPage", "ActivityExecute");
                                                StartActivityForResult(intent, RESULT_FROM_CUSTOM_STEP);
                                                OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left); ;
                                            };
                                            _listStepsCustomViews.Add(stepListItem);
                                            count++;
                                        }
                                    }
                                    else
                                    {
                                        // Single row for a step without entries. The title is
                                        // numbered, so count 3 and name "Brakes" give "3) Brakes",
                                        // and the UI key comes from the step definition instead of
                                        // an entry.
                                        var stepListItem = inflater.Inflate(Resource.Layout.step_list_item, null);
                                        executeDetailsLinearLayout.AddView(stepListItem, customLayoutParams);
                                        var stepTitle = stepListItem.FindViewById<TextView>(Resource.Id.customstepitem_steptitle);
                                        stepTitle.Text = $"{count}) {item.Name}";
                                        // Here the variable names are crossed against the view
                                        // ids. stepResultImage holds customstepitem_stepimage and
                                        // receives the logo or thumbnail, while stepImage holds
                                        // customstepitem_stepresultimage and receives the state
                                        // icon; this gives the same placement as in the entry rows
                                        // above.
                                        var stepResultImage = stepListItem.FindViewById<ImageView>(Resource.Id.customstepitem_stepimage);
                                        stepResultImage.SetImageResource(Resource.Drawable.thunder_logo_ev);
                                        var stepImage = stepListItem.FindViewById<ImageView>(Resource.Id.customstepitem_stepresultimage);

                                        _allStepsTitle.Add(GetStepUiKey(item));
                                        bool changeImage = false;
                                        var img = item.Fields.Where(x => x.Type == TypeDef.Image && x.ShownImage)
                                                                              .OrderBy(x => x.Order)
                                                                              .FirstOrDefault();
                                        if (img != null)
                                        {
                                            var entitydata = act_data.FirstOrDefault(j => j.StepName == item.Name);
                                            DB_Attachment att = null;
                                            if (entitydata != null)
                                                att = await dbAttachRepo.GetLocalAttachmentByAttachmentId(item.Name, img.Name, 0, _activity.ScheduledActivityId, entitydata.AttachmentId ?? 0);

                                            if (att != null && !string.IsNullOrEmpty(att.ThumbFilePath))
                                            {
                                                stepResultImage.SetImageURI(Android.Net.Uri.Parse(att.ThumbFilePath));
                                                changeImage = true;
                                            }
                                        }

                                        var stateData = act_data.FirstOrDefault(j => j.StepName == item.Name);
                                        // Starts at -1 here instead of 0, but both fall through to
                                        // the not-executed icon because only values above zero are
                                        // used.
                                        var finalImg = -1;
                                        if (stateData != null)
                                        {
                                            var valueInt32 = stateData.ValueInt32 ?? 0;
                                            var state = finalRepo.GetFinalStepStateById(valueInt32);
                                            finalImg = FinalStepStateIcon(state, useExtendedResult);
                                        }

                                        if (finalImg > 0)
                                            stepImage.SetImageResource(finalImg);
                                        else
                                            stepImage.SetImageResource(Resource.Drawable.task_resize_not_execute);

                                        if (!changeImage)
                                        {
                                            if (item.Name.ToLower().Contains("signature"))
                                                stepResultImage.SetImageResource(Resource.Drawable.sign);
                                            else
                                            if (item.Name.ToLower().Contains("expense"))
                                                stepResultImage.SetImageResource(Resource.Drawable.coin);
                                        }

                                        // Both handlers open the custom step page for the
                                        // definition's step name, captured from this iteration's
                                        // item.
                                        stepTitle.Click += (arg1, sender) =>
                                        {
                                            var intent = new Intent(this, typeof(ActivityCustomSteps));
                                            intent.PutExtra("SchedActivityId", _activity.ScheduledActivityId);
                                            intent.PutStringArrayListExtra("ActivityDetailsPath", Intent.GetStringArrayListExtra("ActivityExecutePath"));
                                            intent.PutExtra("StepName", item.Name);
                                            intent.PutExtra("ExtendedResult", useExtendedResult);
                                            intent.PutExtra("PreviousPage", "ActivityExecute");
                                            StartActivityForResult(intent, RESULT_FROM_CUSTOM_STEP);
                                            OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left); ;
                                        };
                                        stepResultImage.Click += (arg1, sender) =>
                                        {
                                            var intent = new Intent(this, typeof(ActivityCustomSteps));
                                            intent.PutExtra("SchedActivityId", _activity.ScheduledActivityId);
                                            intent.PutStringArrayListExtra("ActivityDetailsPath", Intent.GetStringArrayListExtra("ActivityExecutePath"));
                                            intent.PutExtra("StepName", item.Name);
                                            intent.PutExtra("ExtendedResult", useExtendedResult);
                                            intent.PutExtra("PreviousPage", "ActivityExecute");
                                            StartActivityForResult(intent, RESULT_FROM_CUSTOM_STEP);
                                            OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left);
                                        };
                                        _listStepsCustomViews.Add(stepListItem);
                                        count++;
                                    }
                                }
                            }
                            // Releases the data rows once every custom row has been built.
                            act_data = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                    }
                }


                //CHECKBOXES
                if (!_isCustom)
                {
                    // Checkbox steps are built only when custom steps were not used. A new sync
                    // connection serves the step image lookups.
                    var attDbrepo = new AttachmentDbRepo(App.Storage.NewDbConnection(AppSettings.CurrentUser.UserId));
                    if (_activity.Steps.Count > 0)
                    {
                        // _stepNoteTexts and _stepViews are filled in the same order as
                        // _activity.Steps, so index i addresses the same step in all three lists.
                        // With no steps, neither list is created here.
                        _stepNoteTexts = new List<EditText>();
                        _stepViews = new List<UGen_ListItemButton>();
                        for (int i = 0; i < _activity.Steps.Count; i++)
                        {
                            var step = _activity.Steps[i];
                            ActivityStepStateEx myStepState;
                            // A local step matches the user's state by server id or by local id; a
                            // step without a local id matches by StepId alone. No match leaves
                            // myStepState null, and the note, measurement and result dialog then
                            // fall back to empty or N/A.
                            if (step.LocalStepId != null)
                                myStepState = _myStepStates.FirstOrDefault(s => s.StepId == step.StepId || s.LocalStepId == step.LocalStepId);
                            else
                                myStepState = _myStepStates.FirstOrDefault(s => s.StepId == step.StepId);
                            // globalState is computed by GetGlobalState from the step and is
                            // applied to the row through UpdateStepView after the other parts of
                            // the row are set.
                            var globalState = GetGlobalState(step);
                            // A note EditText is created per step and pre-filled with the user's
                            // saved note. It is kept in _stepNoteTexts, and its text is what the
                            // note button sends to EditTextPage.
                            var note = new EditText(this);
                            note.Hint = AppResources.ActivitiesExecute_notes_wmk;
                            if (myStepState != null && myStepState.User.UserId == userId)
                            {
                                note.Text = myStepState.Note;
                            }
                            _stepNoteTexts.Add(note);

                            var stepView = new UGen_ListItemButton(this);
                            stepView.Init(executeDetailsLinearLayout, false);
                            stepView.SetBody((i + 1) + ") " + step.ShortDescr, null);
                            stepView.ShowCheckBox_RL(true);
                            stepView.ShowCheckBox_RR(true);
                            // Both checkboxes are shown, and MutualExclusionChecked is turned on
                            // for them.
                            stepView.MutualExclusionChecked = true;
                            stepView.ShowBorder(false);
                            stepView.SetTextBold(true, false);
                            TextView stepName = stepView.View.FindViewById<TextView>(Resource.Id.table_txtview_title);
                            TextView stepDesc = stepView.View.FindViewById<TextView>(Resource.Id.runningJob_textview_stepdescription);
                            TextView stepMisura = stepView.View.FindViewById<TextView>(Resource.Id.misura_descrizione);
                            EditText stepMisuraValue = stepView.View.FindViewById<EditText>(Resource.Id.misura_value);
                            ImageView stepImgView = stepView.View.FindViewById<ImageView>(Resource.Id.rd_myarchivestep_stepimage);
                            ImageView photoBtn = stepView.View.FindViewById<ImageView>(Resource.Id.table_img_r);
                            ImageView noteBtn = stepView.View.FindViewById<ImageView>(Resource.Id.runningJob_btn_camera);
                            TableLayout misuraLayout = stepView.View.FindViewById<TableLayout>(Resource.Id.layout_misura);
                            // Guests can see steps but cannot tick them, enter a measurement or
                            // use the note button.
                            if (isGuest)
                            {
                                stepView.CheckBoxEnable = false;
                                stepMisuraValue.Enabled = false;
                                noteBtn.Enabled = false;
                            }
                            stepName.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
                            photoBtn.Visibility = noteBtn.Visibility = ViewStates.Visible;
                            // Steps that require a picture show the camera-on icon on noteBtn.
                            if (step.PictureRequired)
                            {
                                noteBtn.SetImageResource(Resource.Drawable.pic_camera_on);
                            }
                            // Keeps the last character after a single comma and drops every other
                            // comma. Example: "123" becomes "12,3"; setting that text fires
                            // TextChanged again with "12,3", which rebuilds to the same "12,3" and
                            // stops. Input shorter than two characters is left as is. newVal
                            // starts null, and concatenating null with a string gives that string.
                            stepMisuraValue.TextChanged += (sender, e) =>
                            {
                                var value = stepMisuraValue.Text;
                                if (value.Length >= 2)
                                {
                                    string[] vals = value.Remove(value.Length - 1).Split(',');
                                    string newVal = null;
                                    foreach (var val in vals)
                                    {
                                        newVal += val;
                                    }
                                    newVal = newVal + "," + value.Last();
                                    if (stepMisuraValue.Text != newVal) // setting the same text raises TextChanged again
                                        stepMisuraValue.Text = newVal;
                                }
                            };
                            // The row's own step image view is hidden, and the long description is
                            // shown under the title.
                            stepImgView.Visibility = ViewStates.Gone;
                            stepDesc.Text = step.LongDescr;
                            stepDesc.Visibility = ViewStates.Visible;
                            // UpdateStepImage is given the attachment repository opened for this
                            // section, along with the step and its row view.
                            UpdateStepImage(step, attDbrepo, stepView);
                            // Measured steps show the measurement label and input and disable both
                            // table checkboxes. An existing state pre-fills the value with format
                            // 0.0; for example, 12.34 becomes 12.3, with the decimal separator
                            // following the current culture.
                            if (!string.IsNullOrEmpty(step.DescrizioneMisura))
                            {
                                stepMisura.Visibility = ViewStates.Visible;
                                stepMisura.Text = step.DescrizioneMisura;
                                misuraLayout.Visibility = stepMisuraValue.Visibility = ViewStates.Visible;
                                stepView.View.FindViewById<CheckBox>(Resource.Id.table_chk_l).Enabled = false;
                                stepView.View.FindViewById<CheckBox>(Resource.Id.table_chk_r).Enabled = false;
                                if (myStepState != null)
                                    stepMisuraValue.Text = string.Format("{0:0.0}", myStepState.ValoreMisurato);
                            }
                            UpdateStepView(globalState, stepView);

                            // Long-pressing the step name shows its long description in a
                            // dismissible dialog.
                            stepName.LongClick += (sender, e) =>
                            {
                                var descriptionDialog = new AlertDialog.Builder(this)
                                    .SetTitle(AppResources.StepDetail_Description)
                                    .SetMessage(step.LongDescr)
                                    .SetCancelable(true)
                                    .SetPositiveButton(AppResources.ButtonGeneric_dismiss, (s, e1) => { });

                                descriptionDialog.Show();
                            };
                            // Long-pressing the description shows the user's result. Values 1 to 6
                            // each pick a ListStateEx_Item_Task string, and any other value, or no
                            // state, shows the N/A text.
                            stepDesc.LongClick += (sender, e) =>
                            {
                                string result = AppResources.ButtonGeneric_na;
                                if (myStepState != null)
                                {
                                    if (myStepState.Result == 1)
                                    {
                                        result = AppResources.ListStateEx_Item_Task_1;
                                    }
                                    else if (myStepState.Result == 2)
                                    {
                                        result = AppResources.ListStateEx_Item_Task_2;
                                    }
                                    else if (myStepState.Result == 3)
                                    {
                                        result = AppResources.ListStateEx_Item_Task_3;
                                    }
                                    else if (myStepState.Result == 4)
                                    {
                                        result = AppResources.ListStateEx_Item_Task_4;
                                    }
                                    else if (myStepState.Result == 5)
                                    {
                                        result = AppResources.ListStateEx_Item_Task_optional;
                                    }
                                    else if (myStepState.Result == 6)
                                    {
                                        result = AppResources.ListStateEx_Item_Task_0;
                                    }
                                }
                                var stateDialog = new AlertDialog.Builder(this)
                                    .SetTitle(AppResources.StepDetail_Result)
                                    .SetMessage(result)
                                    .SetCancelable(true)
                                    .SetPositiveButton(AppResources.ButtonGeneric_dismiss, (s, e1) => { });
                                stateDialog.Show();
                            };

                            // The attachment icon opens ActivityAttachments for this step. It
                            // passes the local id when there is one and the server id otherwise,
                            // and ActivityisLocalStep tells the receiver which of the two it got.
                            var attachmentsStepView = stepView.View.FindViewById<ImageView>(Resource.Id.runningJob_stepattachments_imageview);
                            attachmentsStepView.Click += (arg1, sender) =>
                            {
                                var intent = new Intent(this, typeof(ActivityAttachments));
                                intent.PutStringArrayListExtra("ActivityAttachmentsPath", Intent.GetStringArrayListExtra("ActivityExecutePath"));
                                intent.PutExtra("ActivityStepId", step.LocalStepId.HasValue ? step.LocalStepId.Value : step.StepId);
                                intent.PutExtra("ActivityisLocalStep", step.LocalStepId != null);
                                intent.PutExtra("PreviousPage", "ActivityExecute");
                                StartActivityForResult(intent, RESULT_FROM_ACTIVITY_ATTACHMENT);
                                OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left); ;
                            };

                            noteBtn.Click += (sender, arg) =>
                            {
                                var intent = new Intent(this, typeof(EditTextPage));
                                intent.PutStringArrayListExtra("EditTextPage_Path", Intent.GetStringArrayListExtra("ActivityExecutePath"));
                                // EditTextPage gets the step id the same way as the attachment
                                // page, plus the step's position in _activity.Steps. The body text
                                // is the note's current text prefixed with a '\0' character, and a
                                // user id is added only for local steps.
                                intent.PutExtra("EditTextPage_StepId", step.LocalStepId.HasValue ? step.LocalStepId.Value : step.StepId);
                                intent.PutExtra("EditTextPage_StepIndex", _activity.Steps.IndexOf(step));
                                intent.PutExtra("ActivityisLocalStep", step.LocalStepId != null);
                                intent.PutExtra("EditTextPage_Title", step.ShortDescr);
                                intent.PutExtra("EditTextPage_Subtitle", string.Empty);
                                intent.PutExtra("EditTextPage_BodyHint", AppResources.ActivitiesExecute_notes_wmk);
                                intent.PutExtra("EditTextPage_BodyText", '\0' + note.Text);
                                intent.PutExtra("PreviousPage", "ActivityExecute");
                                if (step.LocalStepId != null)
                                    intent.PutExtra("EditTextPage_UserId", userId);
                                var partecipationsXml = new List<string>();
                                foreach (var p in _activity.Partecipations)
                                {
                                    // Every participation is assigned the same filtered list:
                                    // states of this step, limited to the current user's for a
                                    // local step and to other users' otherwise. The assignment
                                    // replaces StepStates on the participation objects held by
                                    // _activity before they are serialized.
                                    var stepStates = _activity.StepStates.Where(
                                        s => (step.LocalStepId != null && s.LocalStepId == step.LocalStepId) || s.StepId == step.StepId);
                                    if (step.LocalStepId != null)
                                        stepStates = stepStates.Where(s => s.User.UserId == userId);
                                    else
                                        stepStates = stepStates.Where(s => s.User.UserId != userId);
                                    p.StepStates = stepStates.ToList();
                                    string OutputStr = Storage.SerDes.ObjectToXmlString(p);
                                    partecipationsXml.Add(OutputStr);
                                }
                                intent.PutStringArrayListExtra("EditTextPage_Partecipations", partecipationsXml);
                                StartActivityForResult(intent, RESULT_FROM_EDIT_STEP_NOTE);
                                OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left); ;
                            };
                            // stepIndex copies i because a for loop variable is shared by all
                            // lambdas created in the loop; without the copy, every handler would
                            // see the final value of i. Both checkboxes report to
                            // StepButtonClicked with the step, its view and that index.
                            var stepIndex = i;
                            stepView.View.FindViewById<CheckBox>(Resource.Id.buttonCheck).Click += (sender, arg) => StepButtonClicked(step, stepView, stepIndex);
                            stepView.View.FindViewById<CheckBox>(Resource.Id.buttonPirateCheck).Click += (sender, arg) => StepButtonClicked(step, stepView, stepIndex);
                            executeDetailsLinearLayout.AddView(stepView.View, pageLayoutParams);
                            _stepViews.Add(stepView);
                            // SetStepPicNoteIcon gets index i, under which the view was just added
                            // to _stepViews, plus both step ids.
                            SetStepPicNoteIcon(i, step.StepId, step.LocalStepId);
                        }
                    }
                }

                //SOLO ORE VIAGGIO E SPESE
                if (!isGuest)
                {
                    // Travel hours and expenses are offered to non-guests only. The button opens
                    // TravelDetails with the caller's path used for both path and title, and adds
                    // the user's participation as XML when one exists.
                    var travelExpensesView = new UGen_ListItemButton(this);
                    //Create a button for the travel hours and expenses
                    travelExpensesView.Init(FindViewById<LinearLayout>(Resource.Id.layout_content), false);
                    travelExpensesView.SetImageArrow(Resource.Drawable.right_arrow);
                    travelExpensesView.SetLogoImage(Resource.Drawable.coin);
                    travelExpensesView.Set(null, AppResources.ActivitiesExecute_hour_travel_expenses, true);
                    travelExpensesView.SetTextBold(true, true);
                    travelExpensesView.SetTextColor(Android.Graphics.Color.Black);
                    travelExpensesView.SetSeparatorSize(0.0, 0.0);
                    travelExpensesView.SetBorder(0, 0, 0, 0.5);
                    var travelExpensesViewLayout = (LinearLayout)travelExpensesView.View;
                    travelExpensesViewLayout.Click += (sender, arg) =>
                    {
                        Intent intent = new Intent(this, typeof(TravelDetails));
                        intent.PutStringArrayListExtra(TravelDetails.PathIntentName, Intent.GetStringArrayListExtra("ActivityExecutePath"));
                        intent.PutStringArrayListExtra(TravelDetails.TitleIntentName, Intent.GetStringArrayListExtra("ActivityExecutePath"));
                        if (_myPartecipation != null)
                            intent.PutExtra(TravelDetails.PartecipationIntentName, Storage.SerDes.ObjectToXmlString(_myPartecipation));
                        intent.PutExtra("PreviousPage", "ActivityExecute");
                        StartActivityForResult(intent, RESULT_FROM_ACTIVITY_PARTECIPATION);
                        OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left); ;
                    };
                    FindViewById<LinearLayout>(Resource.Id.layout_content).AddView(travelExpensesView.View, pageLayoutParams);
                }


                //FIRMA DIGITALE

                var signatureView = new UGen_ListItemButton(this);
                //Create a button for the signature
                signatureView.Init(FindViewById<LinearLayout>(Resource.Id.layout_content), false);
                // The signature button is added for every user, guests included, and opens
                // FirmaDigitale with RESULT_FROM_DIGITAL_SIGNATURE.
                signatureView.SetImageArrow(Resource.Drawable.right_arrow);
                signatureView.SetLogoImage(Resource.Drawable.sign);
                signatureView.Set(null, AppResources.ActivitiesExecute_signature, true);
                signatureView.SetTextBold(true, true);
                signatureView.SetTextColor(Android.Graphics.Color.Black);
                signatureView.SetSeparatorSize(0.0, 0.0);
                signatureView.SetBorder(0, 0, 0, 0.5);
                var signatureViewLayout = (LinearLayout)signatureView.View;
                signatureViewLayout.Click += (sender, arg) =>
                {
                    Intent intent = new Intent(this, typeof(FirmaDigitale));
                    intent.PutExtra("PreviousPage", "ActivityExecute");
                    StartActivityForResult(intent, RESULT_FROM_DIGITAL_SIGNATURE);
                    OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left); ;
                };
                FindViewById<LinearLayout>(Resource.Id.layout_content).AddView(signatureView.View, pageLayoutParams);

                //SEZIONE ATTACHMENT (FOTO VIDEO AUDIO MATERIALI FILES)


                _attachmentsView = new UGen_TableButtons(ApplicationContext);
                _attachmentsView.Init(FindViewById<LinearLayout>(Resource.Id.layout_content), false);
                // A 2 x 4 button table: the first row holds images, videos, audios and spare
                // parts, and the second row holds other files at cell (1, 0).
                _attachmentsView.SetTableSize(2, 4);
                _attachmentsView.SetTitle(AppResources.AttachmentOperation_add_generic);
                _attachmentsView.SetTitleBold(true);

                //FOTO
                int countPhotoAttachments = _attachments.Count(a => a.ContentId == 4);
                // The badge for ContentId 4 attachments shows "+" in markergreen when there are
                // none, otherwise the count in markerred. The count covers everything in
                // _attachments as loaded, whereas the click handler leaves out ids listed in
                // _deletedAttachmentIds.
                var addImagesButton = new ImageView(this);
                addImagesButton.Click += (sender, arg) =>
                {
                    var attachmentsXml = new List<string>();
                    var unsavedAttachmentsXml = new List<string>();
                    // At click time, the saved attachments of this kind minus those in
                    // _deletedAttachmentIds, and the pending unsaved images, are serialized to
                    // XML. They are sent as two separate lists, with adding allowed and read-only
                    // mode off.
                    foreach (var o in _attachments.Where(a => a.ContentId == 4 && !_deletedAttachmentIds.Contains(a.Id)))
                    {
                        string OutputStr = Storage.SerDes.ObjectToXmlString(o);
                        attachmentsXml.Add(OutputStr);
                    }
                    foreach (var unsaved in _pendingAttImages)
                    {
                        string OutputStr = Storage.SerDes.ObjectToXmlString(unsaved);
                        unsavedAttachmentsXml.Add(OutputStr);
                    }
                    var intent = new Intent(this, typeof(ActivityAttachments));
                    intent.PutStringArrayListExtra("ActivityAttachmentsPath", Intent.GetStringArrayListExtra("ActivityExecutePath"));
                    intent.PutExtra("PreviousPage", "ActivityExecute");
                    intent.PutExtra("AttachmentsType", (int)ConstContent.Images);
                    intent.PutStringArrayListExtra("Attachments", attachmentsXml);
                    intent.PutStringArrayListExtra("UnsavedAttachments", unsavedAttachmentsXml);
                    intent.PutExtra("CanAddAttachment", true);
                    intent.PutExtra("ReadonlyMode", false);
                    StartActivityForResult(intent, RESULT_FROM_ACTIVITY_ATTACHMENT);
                    OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left); ;
                };
                _attachmentsView.SetElement(0, 0, Resource.Drawable.pic, AppResources.ButtonGeneric_images);
                if (countPhotoAttachments == 0)
                    _attachmentsView.SetImageNumber(0, 0, "+", addImagesButton, Resource.Color.markergreen);
                else
                    _attachmentsView.SetImageNumber(0, 0, countPhotoAttachments.ToString(), addImagesButton, Resource.Color.markerred);

                //VIDEO
                int countVideoAttachments = _attachments.Count(a => a.ContentId == 5);
                // Same pattern as the image cell, for ContentId 5, with _pendingAttVideos as the
                // unsaved items and ConstContent.Videos as the type.
                var addVideosButton = new ImageView(this);
                addVideosButton.Click += (sender, arg) =>
                {
                    var attachmentsXml = new List<string>();
                    var unsavedAttachmentsXml = new List<string>();
                    foreach (var o in _attachments.Where(a => a.ContentId == 5 && !_deletedAttachmentIds.Contains(a.Id)))
                    {
                        string OutputStr = Storage.SerDes.ObjectToXmlString(o);
                        attachmentsXml.Add(OutputStr);
                    }
                    foreach (var unsaved in _pendingAttVideos)
                    {
                        string OutputStr = Storage.SerDes.ObjectToXmlString(unsaved);
                        unsavedAttachmentsXml.Add(OutputStr);
                    }
                    var intent = new Intent(this, typeof(ActivityAttachments));
                    intent.PutStringArrayListExtra("ActivityAttachmentsPath", Intent.GetStringArrayListExtra("ActivityExecutePath"));
                    intent.PutExtra("PreviousPage", "ActivityExecute");
                    intent.PutExtra("AttachmentsType", (int)ConstContent.Videos);
                    intent.PutStringArrayListExtra("Attachments", attachmentsXml);
                    intent.PutStringArrayListExtra("UnsavedAttachments", unsavedAttachmentsXml);
                    intent.PutExtra("CanAddAttachment", true);
                    intent.PutExtra("ReadonlyMode", false);
                    StartActivityForResult(intent, RESULT_FROM_ACTIVITY_ATTACHMENT);
                    OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left); ;
                };
                _attachmentsView.SetElement(0, 1, Resource.Drawable.camera, AppResources.ButtonGeneric_videos);
                if (countVideoAttachments == 0)
                    _attachmentsView.SetImageNumber(0, 1, "+", addVideosButton, Resource.Color.markergreen);
                else
                    _attachmentsView.SetImageNumber(0, 1, countVideoAttachments.ToString(), addVideosButton, Resource.Color.markerred);

                //AUDIO
                int countAudioAttachments = _attachments.Count(a => a.ContentId == 7);
                // Same pattern for ContentId 7, using _pendingAttAudios and ConstContent.Audios.
                var addAudiosButton = new ImageView(this);
                addAudiosButton.Click += (sender, arg) =>
                {
                    var attachmentsXml = new List<string>();
                    var unsavedAttachmentsXml = new List<string>();
                    foreach (var o in _attachments.Where(a => a.ContentId == 7 && !_deletedAttachmentIds.Contains(a.Id)))
                    {
                        string OutputStr = Storage.SerDes.ObjectToXmlString(o);
                        attachmentsXml.Add(OutputStr);
                    }
                    foreach (var unsaved in _pendingAttAudios)
                    {
                        string OutputStr = Storage.SerDes.ObjectToXmlString(unsaved);
                        unsavedAttachmentsXml.Add(OutputStr);
                    }
                    var intent = new Intent(this, typeof(ActivityAttachments));
                    intent.PutStringArrayListExtra("ActivityAttachmentsPath", Intent.GetStringArrayListExtra("ActivityExecutePath"));
                    intent.PutExtra("PreviousPage", "ActivityExecute");
                    intent.PutExtra("AttachmentsType", (int)ConstContent.Audios);
                    intent.PutStringArrayListExtra("Attachments", attachmentsXml);
                    intent.PutStringArrayListExtra("UnsavedAttachments", unsavedAttachmentsXml);
                    intent.PutExtra("CanAddAttachment", true);
                    intent.PutExtra("ReadonlyMode", false);
                    StartActivityForResult(intent, RESULT_FROM_ACTIVITY_ATTACHMENT);
                    OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left); ;
                };
                _attachmentsView.SetElement(0, 2, Resource.Drawable.sound, AppResources.ButtonGeneric_audios);
                if (countAudioAttachments == 0)
                    _attachmentsView.SetImageNumber(0, 2, "+", addAudiosButton, Resource.Color.markergreen);
                else
                    _attachmentsView.SetImageNumber(0, 2, countAudioAttachments.ToString(), addAudiosButton, Resource.Color.markerred);


                //MATERIALI
                int countSparePartAttachments = dbSparePartsRepo.GetDistinctUsedTools(_usedSparePart);
                // The spare parts badge counts distinct used tools in _usedSparePart. Without a
                // ride, the click shows a toast and returns before _activity.Ride.RideId is read.
                var attSpareParts = new ImageView(this);
                attSpareParts.Click += (sender, arg) =>
                {
                    if (_activity.Ride == null)
                    {
                        Toast.MakeText(this, AppResources.Msg_ActivitiesDetails_spare_parts_not_managed_for_category, ToastLength.Short).Show();
                        return;
                    }

                    // The gallery gets the activity's server id, its local id (0 when null), the
                    // ride id and LocalState as an int, and returns with RESULT_FROM_SPARE_PARTS.
                    Intent intent = new Intent(this, typeof(SparePartsGallery));
                    intent.PutStringArrayListExtra("SparePartsGallery_Path", Intent.GetStringArrayListExtra("ActivityExecutePath"));
                    intent.PutExtra("SparePartsGallery_Position", AppResources.MainMenu_Category_path_spare_parts);
                    intent.PutExtra("PreviousPage", "ActivityDetails");
                    intent.PutExtra("SparePartsGallery_ActivityId", _activity.ScheduledActivityId);
                    intent.PutExtra("SparePartsGallery_LocalScheduledActivityId", _activity.LocalScheduledActivityId.GetValueOrDefault(0));
                    intent.PutExtra("SparePartsGallery_RideId", _activity.Ride.RideId);
                    intent.PutExtra("SparePartsGallery_ActivityType", (int)_activity.LocalState);
                    StartActivityForResult(intent, RESULT_FROM_SPARE_PARTS);
                    OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left); ;
                };
                _attachmentsView.SetElement(0, 3, Resource.Drawable.smonta_monta, AppResources.ButtonGeneric_spare_parts);

                // GetCell may return null, so the cell styling is guarded. Without a ride, the
                // cell is grayed with white text and icon and no number, and its icon shows the
                // same toast. With a ride, the icon is tinted gray and the badge follows the usual
                // "+" or count rule.
                var cellSpareParts = _attachmentsView.GetCell(0, 3);
                if (_activity.Ride == null)
                {
                    _attachmentsView.SetImageNumber(0, 3, "", attSpareParts, Resource.Color.ze_gray);

                    if (cellSpareParts != null)
                    {
                        cellSpareParts.TxtImageNumber.Text = "";
                        cellSpareParts.TxtBody.SetTextColor(new Color(ContextCompat.GetColor(ApplicationContext, Resource.Color.white)));
                        cellSpareParts.CellLayout.SetBackgroundColor(new Color(ContextCompat.GetColor(ApplicationContext, Resource.Color.ze_gray)));
                        cellSpareParts.ImgView.SetColorFilter(new Color(ContextCompat.GetColor(ApplicationContext, Resource.Color.white)));
                        cellSpareParts.ImgView.Clickable = true;
                        cellSpareParts.ImgView.Click += (arg, sender) =>
                        {
                            Toast.MakeText(this, AppResources.Msg_ActivitiesDetails_spare_parts_not_managed_for_category, ToastLength.Short).Show();
                        };
                    }
                }
                else
                {
                    if (cellSpareParts != null)
                    {
                        cellSpareParts.ImgView.SetColorFilter(new Color(ContextCompat.GetColor(ApplicationContext, Resource.Color.ze_gray)));
                    }
                    if (countSparePartAttachments == 0)
                        _attachmentsView.SetImageNumber(0, 3, "+", attSpareParts, Resource.Color.markergreen);
                    else
                        _attachmentsView.SetImageNumber(0, 3, countSparePartAttachments.ToString(), attSpareParts, Resource.Color.markerred);
                }

                //ALTRI FILE
                int countFileAttachments = _attachments.Count(a => a.ContentId != 4 && a.ContentId != 7 && a.ContentId != 5);
                // Other files are every attachment whose ContentId is not 4, 5 or 7, so any other
                // content id is counted in this cell. Pending items come from _pendingAttFiles.
                var addFilesButton = new ImageView(this);
                addFilesButton.Click += (sender, arg) =>
                {
                    var attachmentsXml = new List<string>();
                    var unsavedAttachmentsXml = new List<string>();
                    foreach (var o in _attachments.Where(a => a.ContentId != 4 && a.ContentId != 7 && a.ContentId != 5 && !_deletedAttachmentIds.Contains(a.Id)))
                    {
                        string OutputStr = Storage.SerDes.ObjectToXmlString(o);
                        attachmentsXml.Add(OutputStr);
                    }

                    foreach (var unsaved in _pendingAttFiles)
                    {
                        string OutputStr = Storage.SerDes.ObjectToXmlString(unsaved);
                        unsavedAttachmentsXml.Add(OutputStr);
                    }

                    Intent intent = new Intent(this, typeof(ActivityAttachments));
                    intent.PutStringArrayListExtra("ActivityAttachmentsPath", Intent.GetStringArrayListExtra("ActivityExecutePath"));
                    intent.PutExtra("PreviousPage", "ActivityExecute");
                    intent.PutExtra("AttachmentsType", (int)ConstContent.Files);
                    intent.PutStringArrayListExtra("Attachments", attachmentsXml);
                    intent.PutStringArrayListExtra("UnsavedAttachments", unsavedAttachmentsXml);
                    intent.PutExtra("CanAddAttachment", true);
                    intent.PutExtra("ReadonlyMode", false);
                    StartActivityForResult(intent, RESULT_FROM_ACTIVITY_ATTACHMENT);
                    OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left); ;
                };
                _attachmentsView.SetElement(1, 0, Resource.Drawable.clip, "Files");
                if (countFileAttachments == 0)
                    _attachmentsView.SetImageNumber(1, 0, "+", addFilesButton, Resource.Color.markergreen);
                else
                    _attachmentsView.SetImageNumber(1, 0, countFileAttachments.ToString(), addFilesButton, Resource.Color.markerred);


                _attachmentsView.SetSeparatorSize(2.0, 0.0);
                FindViewById<LinearLayout>(Resource.Id.layout_content).AddView(_attachmentsView.View, pageLayoutParams);
                // Finish and pause sit in a three-column button group. For guests the whole group
                // is hidden and neither button is created.
                var groupButtonsView = new UGen_GroupButtons(ApplicationContext);
                groupButtonsView.Init(FindViewById<LinearLayout>(Resource.Id.layout_content), true);
                groupButtonsView.SetNumberCols(3);
                if (isGuest)
                {
                    groupButtonsView.View.Visibility = ViewStates.Gone;
                }
                else
                {
                    // Finish opens ActivityDetails with the execute button extra set to true and
                    // returns with RESULT_FROM_ACTIVITY_DETAILS_EXECUTE.
                    finishButton = new Button(this);
                    finishButton.Text = AppResources.ButtonGeneric_finish;
                    finishButton.Click += async (sender, e) =>
                    {
                        //Show the execute details
                        Intent intent = new Intent(this, typeof(ActivityDetails));
                        intent.PutStringArrayListExtra("ActivityDetailsPath", Intent.GetStringArrayListExtra("ActivityExecutePath"));
                        intent.PutExtra("ActivityDetailsUseExecuteButton", true);
                        intent.PutExtra("PreviousPage", "ActivityExecute");
                        StartActivityForResult(intent, RESULT_FROM_ACTIVITY_DETAILS_EXECUTE);
                        OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left); ;
                    };
                    groupButtonsView.Set(finishButton);


                    // Pause opens the same page without the execute button extra and returns with
                    // RESULT_FROM_ACTIVITY_DETAILS_PARTIAL_EXECUTE, so the two buttons differ only
                    // in that extra and in the request code.
                    pauseButton = new Button(this);
                    pauseButton.Text = AppResources.ButtonGeneric_pause;
                    pauseButton.Click += async (sender, e) =>
                    {
                        var intent = new Intent(this, typeof(ActivityDetails));
                        intent.PutStringArrayListExtra("ActivityDetailsPath", Intent.GetStringArrayListExtra("ActivityExecutePath"));
                        intent.PutExtra("PreviousPage", "ActivityExecute");
                        StartActivityForResult(intent, RESULT_FROM_ACTIVITY_DETAILS_PARTIAL_EXECUTE);
                        OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left); ;
                    };
                    groupButtonsView.Set(pauseButton);
                }

                // The page becomes visible only after every section has been added.
                FindViewById<LinearLayout>(Resource.Id.layout_content).Visibility = ViewStates.Visible;
                // Requests an immediate garbage collection after the bitmaps and view objects have
                // been created.
                GC.Collect();
            }
            catch (Exception ex)
            {
                // Any failure not handled inside the load shows a generic error toast, logs the
                // full exception under TAG and closes the page.
                Toast.MakeText(this, AppResources.Msg_Generic_unexpected_error, ToastLength.Short).Show();
                Android.Util.Log.Error(TAG, ex.ToString());
                Finish();
            }
            finally
            {
                // Runs on every exit, including the early returns: it dismisses the wait dialog if
                // one was created and clears _busy.
                if (dialog != null)
                {
                    dialog.Dismiss();
                }
                _busy = false;
            }
            // Reached after a normal load or after the catch, but not after the early returns for
            // a missing activity, so _init keeps its earlier value in those cases.
            _init = false;
        }
    }
}
