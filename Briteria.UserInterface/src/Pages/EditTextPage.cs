/*
 * Shows a full-screen note editor or viewer for one step and hands the outcome back to the calling
 * page as an activity result. OnCreate reads everything from Intent extras: a title, then
 * optionally other users' notes from XML-serialized participations or step states, then either an
 * editable text field with Save and Cancel or a read-only text with Cancel only. Both buttons set
 * _saveChanges and then call OnBack, which builds the reply Intent, echoes the step index and id
 * with the edited text when saving, and finishes the activity. OnActivityResult can forward a
 * MainMenu return back through OnBack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Briteria.Common;
using Briteria.UIEntities.Entities;
using static Briteria.Storage.SerDes;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Utils;

namespace Briteria.UserInterface.Pages
{
    [Activity(Label = "Edit Text", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]
    class EditTextPage : UActivity, GestureDetector.IOnGestureListener
    {
        UGen_TableTextView _titleView;
        /// <summary>
        /// Created only when the EditTextPage_SaveButton extra is true or absent; otherwise it
        /// stays null, which DispatchTouchEvent checks for.
        /// </summary>
        UGen_EditText _myNotesText;
        /// <summary>
        /// Created only in read-only mode, the opposite case from _myNotesText.
        /// </summary>
        UGen_ViewText _myNotesView;
        /// <summary>
        /// Read by OnBack to choose between Result.Ok and Result.Canceled; only the Save button
        /// sets it to true.
        /// </summary>
        bool _saveChanges;

        protected override int TopLayoutResourceId()
        {
            return 2131296377;
        }

        /// <summary>
        /// Builds the reply for the caller. An explicit previousPage wins; otherwise the
        /// PreviousPage extra from the incoming Intent is echoed.
        /// </summary>
        public override void OnBack(string previousPage = null)
        {
            var intentEdit = new Intent();
            intentEdit.PutExtra("ReturnedPage", "EditTextPage");
            intentEdit.PutExtra("PreviousPage", previousPage ?? Intent.GetStringExtra("PreviousPage"));
            intentEdit.PutExtra("Transition", (int)RRConstants.Transition.LeftToRight);
            if (_saveChanges)
            {
                // The step index and id are passed back unchanged (0 if they were never supplied)
                // so the caller can match the text to its step.
                intentEdit.PutExtra("EditTextPage_StepIndex", Intent.GetIntExtra("EditTextPage_StepIndex", 0));
                intentEdit.PutExtra("EditTextPage_StepId", Intent.GetIntExtra("EditTextPage_StepId", 0));
                // Safe to dereference only because _saveChanges becomes true solely through the
                // Save button, which exists only when _myNotesText was created.
                intentEdit.PutExtra("EditTextPage_EditNotes", _myNotesText.GetBody());
                SetResult(Result.Ok, intentEdit);
            }
            else
                SetResult(Result.Canceled, intentEdit);
            Finish();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Points the shared broadcast helper at this activity each time it returns to the
            // foreground, then refreshes the network indicator.
            AppServices.Broadcast.UpdateReceiverContext(this);
            RefreshNetworkStatus();
        }

        protected override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)Application).CurrentActivity = this;
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.EditText);
            // The EditTextPage_Path extra is required: GetStringArrayListExtra returns null when
            // it is absent, and ToList on null throws.
            Init(Intent.GetStringArrayListExtra("EditTextPage_Path").ToList());

            Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);

            // Make this activity non-rotable because rotation is a memory-exhaustive operation...
            RequestedOrientation = ScreenOrientation.Portrait;

            _titleView = new UGen_TableTextView(ApplicationContext);
            _titleView.Init(FindViewById<LinearLayout>(Resource.Id.topLayout), true);
            _titleView.SetTableSize(1, 1, true);
            // The subtitle is optional and passed as null when its extra is missing.
            _titleView.SetElement(0, 0, Intent.GetStringExtra("EditTextPage_Title"), Intent.HasExtra("EditTextPage_Subtitle") ? Intent.GetStringExtra("EditTextPage_Subtitle") : null);
            _titleView.SetTextBold(0, 0, true, true);
            _titleView.SetSeparatorColor(Resource.Color.gray_separator);

            // Participations take precedence. Step states are shown only when no participations
            // extra is present, and at most one of the two lists is rendered.
            if (Intent.HasExtra("EditTextPage_Partecipations"))
            {
                var partecipations = new List<ActivityPartecipationEx>();
                foreach (var partecipationTxt in Intent.GetStringArrayListExtra("EditTextPage_Partecipations"))
                {
                    var encoding = XmlEncoding.PlainText;
                    var partecipation = Storage.SerDes.XmlStringToObject<ActivityPartecipationEx>(partecipationTxt, out encoding);
                    partecipations.Add(partecipation);
                }
                // Keeps only other users' non-empty notes. For example, three entries where one is
                // the current user's and one has an empty note leave a one-row table.
                var partecipationList = partecipations.Where(p => p.User.UserId != AppSettings.CurrentUser.UserId && !string.IsNullOrEmpty(p.Note)).ToList();
                var titlePartecipationsView = new UGen_TableTextView(ApplicationContext);
                titlePartecipationsView.Init(FindViewById<LinearLayout>(Resource.Id.bodyLayout), true);
                titlePartecipationsView.SetTableSize(partecipationList.Count, 1, true);
                // The second argument is three eighths of WidthScreen, so a width of 800 gives
                // 300.
                titlePartecipationsView.SetSeparatorSize(1, 3 * WidthScreen / 8f);
                // Dates are formatted with the app culture, or the invariant culture when none is
                // set.
                var voCulture = AppResources.Culture ?? System.Globalization.CultureInfo.InvariantCulture;
                for (var index = 0; index < partecipationList.Count; index++)
                {
                    var partecipation = partecipationList[index];
                    titlePartecipationsView.SetTextStyleTitle(index, 0, Resource.Style.TextViewStyle_MyNotes);
                    titlePartecipationsView.SetTextBold(index, 0, true, true);
                    // Each row's heading is the author's name plus the local time of the
                    // participation, and its body is that user's note.
                    titlePartecipationsView.SetElement(index, 0, $"{partecipation.User.FirstName} {partecipation.User.LastName} - {partecipation.Date.ToLocalTime().ToString(voCulture)}", partecipation.Note);
                }
            }
            else if (Intent.HasExtra("EditTextPage_StepStates"))
            {
                var stepStates = new List<ActivityStepStateEx>();
                foreach (var stepStateTxt in Intent.GetStringArrayListExtra("EditTextPage_StepStates"))
                {
                    var encoding = XmlEncoding.PlainText;
                    var stepState = Storage.SerDes.XmlStringToObject<ActivityStepStateEx>(stepStateTxt, out encoding);
                    stepStates.Add(stepState);
                }
                // Same filtering as for participations, but the timestamp shown is
                // StateLastModify.
                var stepStateList = stepStates.Where(s => s.User.UserId != AppSettings.CurrentUser.UserId && !string.IsNullOrEmpty(s.Note)).ToList();
                var titlepartecipationsView = new UGen_TableTextView(ApplicationContext);
                titlepartecipationsView.Init(FindViewById<LinearLayout>(Resource.Id.bodyLayout), true);
                titlepartecipationsView.SetTableSize(stepStateList.Count, 1, true);
                titlepartecipationsView.SetSeparatorSize(1, 3 * WidthScreen / 8f);
                var voCulture = AppResources.Culture ?? System.Globalization.CultureInfo.InvariantCulture;
                for (var index = 0; index < stepStateList.Count; index++)
                {
                    var stepState = stepStateList[index];
                    titlepartecipationsView.SetTextStyleTitle(index, 0, Resource.Style.TextViewStyle_MyNotes);
                    titlepartecipationsView.SetTextBold(index, 0, true, true);
                    titlepartecipationsView.SetElement(index, 0, $"{stepState.User.FirstName} {stepState.User.LastName} - {stepState.StateLastModify.ToLocalTime().ToString(voCulture)}", stepState.Note);
                }
            }
            // The extra defaults to true, so a caller that omits it gets an editable field. The
            // same read at the button group must agree with this one.
            if (Intent.GetBooleanExtra("EditTextPage_SaveButton", true))
            {
                _myNotesText = new UGen_EditText(ApplicationContext);
                _myNotesText.Init(FindViewById<LinearLayout>(Resource.Id.bodyLayout), true);
                _myNotesText.SetBodySingleLine(false);
                // No title is given; the hint and the initial text come from the Intent, and
                // either may be null.
                _myNotesText.Set(null,
                                 Intent.GetStringExtra("EditTextPage_BodyHint"),
                                Intent.GetStringExtra("EditTextPage_BodyText"));
                _myNotesText.SetSeparatorSize(1, 3 * WidthScreen / 8f);
                _myNotesText.PerformClick();
            }
            else
            {
                _myNotesView = new UGen_ViewText(ApplicationContext);
                _myNotesView.Init(FindViewById<LinearLayout>(Resource.Id.bodyLayout), true);
                _myNotesView.SetTableSize(1, 1);
                _myNotesView.SetElement(0, 0, null, Intent.GetStringExtra("EditTextPage_BodyText"));
                _myNotesView.SetSeparatorSize(1, 3 * WidthScreen / 8f);
            }

            var groupButtons = new UGen_GroupButtons(ApplicationContext);
            groupButtons.Init(FindViewById<LinearLayout>(Resource.Id.bottomLayout), true);

            // Two columns hold Save and Cancel; read-only mode uses one column for Cancel alone.
            if (Intent.GetBooleanExtra("EditTextPage_SaveButton", true))
            {
                // Change note button...
                groupButtons.SetNumberCols(2);
                var saveButton = new Button(this);
                saveButton.Text = AppResources.ButtonGeneric_save;
                saveButton.Click += (object sender, EventArgs arg) =>
                {
                    // The flag must be set before OnBack, because OnBack reads it to pick the
                    // result code.
                    _saveChanges = true;
                    OnBack();
                };
                groupButtons.Set(saveButton);
            }
            else
                groupButtons.SetNumberCols(1);

            // Cancel button...
            var cancelButton = new Button(this);
            cancelButton.Text = AppResources.ButtonGeneric_cancel;
            cancelButton.Click += (object sender, EventArgs arg) =>
            {
                // Cancel still returns through OnBack, so the caller always gets ReturnedPage and
                // PreviousPage, with Result.Canceled.
                _saveChanges = false;
                OnBack();
            };
            groupButtons.Set(cancelButton);
        }

        void HideKeyboard(EditText _editText)
        {
            // Hides the soft keyboard tied to the given field's window; the 0 flag requests no
            // special hide behavior.
            var imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
            imm.HideSoftInputFromWindow(_editText.WindowToken, 0);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // A child page may finish without data, in which case nothing is forwarded.
            if (data != null)
            {
                GuiHelper.ExecuteTransition(this, data);
                // my notes is the returned page from the edit page clicked from my notes...
                // forward the transition to the Maun Menu (previous page)
                if (string.Equals(data.GetStringExtra("PreviousPage"), "MainMenu", StringComparison.OrdinalIgnoreCase))
                {
                    // Rewrites this page's own PreviousPage extra so that OnBack, called with no
                    // argument, picks up MainMenu and the return continues one more level up.
                    Intent.PutExtra("PreviousPage", "MainMenu");
                    OnBack(); // OnBack automatically find returned page from intent extra...
                }
            }
        }

        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // Back is turned into a normal OnBack return, and the key is then still passed to the
            // base handler.
            if (keyCode == Keycode.Back)
                OnBack();
            return base.OnKeyDown(keyCode, e);
        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            // Every touch anywhere in the window hides the keyboard for the edit field when one
            // exists. The event is then dispatched as usual.
            InputMethodManager imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
            if(_myNotesText != null)
                imm.HideSoftInputFromWindow(_myNotesText.View.WindowToken, 0);
            return base.DispatchTouchEvent(e);
        }

        /// <summary>
        /// Gesture listener callbacks: the bool handlers all report the gesture as consumed without
        /// acting on it, and the void ones do nothing.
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
            return;
        }

        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            return true;
        }

        public void OnShowPress(MotionEvent e)
        {
            return;
        }

        public bool OnSingleTapUp(MotionEvent e)
        {
            return true;
        }
    }
}
