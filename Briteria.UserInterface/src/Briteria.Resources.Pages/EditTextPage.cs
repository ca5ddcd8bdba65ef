/*
 * Presents a title, optional notes left by other users, and a body text that is either editable
 * with SAVE and CANCEL buttons or read-only with CANCEL only, then hands the outcome back to the
 * calling activity. Everything is configured from Intent extras read in OnCreate. The
 * EditTextPageSaveButton flag, read twice with default true, decides both the body control and the
 * button layout. SAVE packs the edited text into a result Intent whose keys depend on
 * EditTextPage_Subject. CANCEL, the Back key and a MainMenu result from a child all go through
 * OnBack, which returns Canceled with PreviousPage and a LeftToRight translation hint.
 */
using System;

using Android.App;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Content.PM;
using Android.Content;

using Briteria.UserInterface.Resources.Receivers;
using Briteria.Resources.UserControls;
using System.Linq;
using Briteria.UserInterface.Resources.pages;
using Briteria.DataBuffer;

namespace Briteria.Resources.Pages
{
    [Activity(Label = "Edit Text", Icon = "@drawable/BriteriaLogo", Theme = "@style/Theme.NoTitle")]
    class EditTextPage : UActivity, GestureDetector.IOnGestureListener
    {
        /// <summary>
        /// Single-cell table showing EditTextPage_TitleTitle in bold, with EditTextPage_TitleBody
        /// under it when that extra is not empty.
        /// </summary>
        private UGen_TableTextView _Title;
        /// <summary>
        /// Only one of _EditBody and _ViewBody is created, depending on EditTextPageSaveButton; the
        /// SAVE handler reads _EditBody, which exists whenever SAVE does.
        /// </summary>
        private UGen_EditText _EditBody;
        private UGen_ViewText _ViewBody;
        private UGen_GroupButtons _GroupButtons;

        protected override int TopLayoutResourceId()
        {
            return Resource.Id.SidesEditText;
        }
        /// <summary>
        /// Ends this page with Result.Canceled. An explicit previousPage wins; otherwise the
        /// PreviousPage extra received from the caller is passed back unchanged, so a MainMenu
        /// request keeps travelling up the activity stack.
        /// </summary>
        public override void OnBack(string previousPage = null)
        {
            Intent i = new Intent();
            if (previousPage != null)
            {
                i.PutExtra("PreviousPage", previousPage);
            }
            else
            {
                i.PutExtra("PreviousPage", Intent.GetStringExtra("PreviousPage"));
            }

            i.PutExtra("Translation", "LeftToRight");
            SetResult(Result.Canceled, i);
            Finish();
        }
        protected override void OnResume()
        {
            base.OnResume();

            // Points the shared broadcast receiver at this activity each time it comes back to the
            // foreground, then calls refreshNetworkStatus.
            Briteria.UserInterface.Resources.Receivers.Receivers.BR.updateReceiverContext(this);
            this.refreshNetworkStatus();
        }
        protected override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)this.Application).CurrentActivity = this;

            base.OnCreate(bundle);

            SetContentView(Resource.Layout.EditTextPage);

            // The caller must supply EditTextPagePath, because ToList on a missing (null) list
            // throws ArgumentNullException.
            this.Init(Intent.GetStringArrayListExtra("EditTextPagePath").ToList<string>());

            this.RequestedOrientation = ScreenOrientation.Portrait;

            this._Title = new UGen_TableTextView(this.ApplicationContext);
            this._Title.Init(FindViewById<LinearLayout>(Resource.Id.VTitle), true);
            this._Title.SetTableSize(1, 1, true);
            // A missing TitleBody extra is null, not empty, so it takes the else branch and passes
            // null as the body, which gives the same title-only result.
            if (Intent.GetStringExtra("EditTextPage_TitleBody") == string.Empty)
            {
                this._Title.SetElement(0, 0, Intent.GetStringExtra("EditTextPage_TitleTitle"), null, null);
            }
            else
            {
                this._Title.SetElement(0, 0, Intent.GetStringExtra("EditTextPage_TitleTitle"), Intent.GetStringExtra("EditTextPage_TitleBody"), null);
            }

            this._Title.SetTextBold(0, 0, true, true);
            this._Title.SetSeparatorColor(Resource.Color.very_light_grey_C0BFB9);
            // Notes from other users appear only when Storage holds additional information for the
            // running activity. Each note becomes one row titled "First Last - Date" with the note
            // text below it.
            if (Storage.CurrentRunningActivityAdditionalInformation != null)
            {
                UGen_TableTextView otherNotesTableTextView = new UGen_TableTextView(this.ApplicationContext);
                otherNotesTableTextView.Init(FindViewById<LinearLayout>(Resource.Id.VBody), true);
                otherNotesTableTextView.SetTableSize(Storage.CurrentRunningActivityAdditionalInformation.OtherActivityNotes.Count, 1, true);
                // Integer arithmetic: with a screen width of 1080 the separator size is 3 * 1080 /
                // 8 = 405.
                otherNotesTableTextView.SetSeparatorSize(1, (3 * this._WidthScreen / 8));
                for (int i = 0; i < Storage.CurrentRunningActivityAdditionalInformation.OtherActivityNotes.Count; i++)
                {
                    otherNotesTableTextView.SetTextStyleTitle(i, 0, Resource.Style.TextNormalBlueBlack);
                    otherNotesTableTextView.SetTextBold(i, 0, true, true);
                    otherNotesTableTextView.SetElement(i, 0, Storage.CurrentRunningActivityAdditionalInformation.OtherActivityNotes[i].User.FirstName + " " + Storage.CurrentRunningActivityAdditionalInformation.OtherActivityNotes[i].User.LastName + " - "
                        + Storage.CurrentRunningActivityAdditionalInformation.OtherActivityNotes[i].Date, Storage.CurrentRunningActivityAdditionalInformation.OtherActivityNotes[i].Note);
                }
            }
            // A missing extra defaults to true, so callers get edit mode unless they explicitly
            // pass false.
            if (Intent.GetBooleanExtra("EditTextPageSaveButton", true))
            {
                this._EditBody = new UGen_EditText(this.ApplicationContext);
                this._EditBody.Init(FindViewById<LinearLayout>(Resource.Id.VBody), true);
                this._EditBody.SetBodySingleLine(false);
                this._EditBody.Set(null, Intent.GetStringExtra("EditTextPage_BodyHint"), Intent.GetStringExtra("EditTextPage_BodyBody"));
                this._EditBody.SetSeparatorSize(1, (3 * this._WidthScreen / 8));
                this._EditBody.PerformClick();
            }
            else
            {
                this._ViewBody = new UGen_ViewText(this.ApplicationContext);
                this._ViewBody.Init(FindViewById<LinearLayout>(Resource.Id.VBody), true);
                this._ViewBody.SetTableSize(1, 1);
                this._ViewBody.SetElement(0, 0, null, Intent.GetStringExtra("EditTextPage_BodyBody"));
                this._ViewBody.SetSeparatorSize(1, (3 * this._WidthScreen / 8));
            }
            this._GroupButtons = new UGen_GroupButtons(this.ApplicationContext);
            this._GroupButtons.Init(FindViewById<LinearLayout>(Resource.Id.VButtons), true);
            // Same flag and default as above, so SAVE appears exactly when _EditBody exists: two
            // columns for SAVE plus CANCEL, otherwise one column for CANCEL.
            if (Intent.GetBooleanExtra("EditTextPageSaveButton", true))
            {
                this._GroupButtons.SetNumberCols(2);
                Button saveButton = new Button(this);
                saveButton.Text = "SAVE";
                saveButton.Click += delegate
                {
                    Intent resultData = new Intent();

                    // The subject decides the result keys. ActivityNew returns the text as
                    // EditTextPage_AddNotes in a plain Intent. ActivityExecute returns the same
                    // key in an Intent aimed at ActivityExecute. ActivityExecute_ActivityStep
                    // returns step data.
                    if (Intent.GetStringExtra("EditTextPage_Subject") == "ActivityNew")
                    {
                        resultData.PutExtra("EditTextPage_AddNotes", this._EditBody.GetBody());
                    }
                    else if (Intent.GetStringExtra("EditTextPage_Subject") == "ActivityExecute")
                    {
                        resultData = new Intent(this, typeof(ActivityExecute));
                        resultData.PutExtra("EditTextPage_AddNotes", this._EditBody.GetBody());
                    }
                    else if (Intent.GetStringExtra("EditTextPage_Subject") == "ActivityExecute_ActivityStep")
                    {
                        resultData = new Intent(this, typeof(ActivityExecute));
                        // A null body yields only an empty StepsBody, with no position and no
                        // arrow flag. A non-null body also sends the step position (default 0) and
                        // marks CommentAdded for non-empty text and CommentNotAdded for "".
                        if (this._EditBody.GetBody() != null)
                        {
                            resultData.PutExtra("ActivityExecute_SubjectPosition", Intent.GetIntExtra("EditTextPage_SubjectPosition", 0));                            
                            resultData.PutExtra("ActivityExecute_StepsBody", this._EditBody.GetBody());
                            if (this._EditBody.GetBody() != String.Empty)
                            {
                                resultData.PutExtra("ActivityExecute_ChangeArrow", "CommentAdded");
                            }
                            else
                            {
                                resultData.PutExtra("ActivityExecute_ChangeArrow", "CommentNotAdded");
                            }
                        }
                        else
                        {
                            resultData.PutExtra("ActivityExecute_StepsBody", string.Empty);
                        }
                    }
                    else
                    {
                        OnBack();
                    }

                    // Carries the same Translation hint that this page's own OnActivityResult
                    // reads from its children to choose the back animation.
                    resultData.PutExtra("Translation", "LeftToRight");
                    SetResult(Result.Ok, resultData);
                    Finish();
                };
                this._GroupButtons.Set(saveButton);
            }
            else
            {
                this._GroupButtons.SetNumberCols(1);
            }
            // CANCEL is added after SAVE, so it sits in the last column when both buttons exist.
            Button cancelButton = new Button(this);
            cancelButton.Text = "CANCEL";
            cancelButton.Click += delegate
            {
                this.OnBack();
            };
            this._GroupButtons.Set(cancelButton);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // A null data Intent means the child closed without a result, so no animation change
            // or forwarding happens.
            if (data != null) //caso in cui si ritorna dalla activity precedente (tasti avanti e indietro evo)
            {
                // Picks the transition from the child's Translation hint; any other value keeps
                // the default animation.
                if (data.GetStringExtra("Translation").CompareTo("TopToBottom") == 0)
                {
                    OverridePendingTransition(Resource.Animation.AnimationBottom, Resource.Animation.AnimationTop);
                }
                else if (data.GetStringExtra("Translation").CompareTo("LeftToRight") == 0)
                {
                    OverridePendingTransition(Resource.Animation.AnimationLeft, Resource.Animation.AnimationRight);
                }

                // Writing MainMenu into this page's own PreviousPage extra makes OnBack() forward
                // it to the caller. This has the same effect as OnBack("MainMenu"), so each
                // activity in the stack closes in turn.
                if (data.GetStringExtra("PreviousPage") == "MainMenu")
                {
                    Intent.PutExtra("PreviousPage", "MainMenu");
                    this.OnBack();
                }
            }
        }
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // Back sets the Canceled result through OnBack before the base key handling runs.
            if (keyCode == Keycode.Back)
            {
                this.OnBack();
            }
            return base.OnKeyDown(keyCode, e);
        }


        /// <summary>
        /// Reports every touch as handled at activity level.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            return true;
        }

        /// <summary>
        /// These gesture-listener callbacks consume their events without acting on them; the void
        /// ones do nothing.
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
