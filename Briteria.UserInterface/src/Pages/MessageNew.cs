/*
 * Composes either a new discussion or a reply to an existing one, choosing the mode from the
 * "PreviousPage" extra: "MessagesInOut" means new discussion, "MessageView" means reply. OnCreate
 * builds the recipient row, which opens SelectSubject with a flat list of users, and the send and
 * cancel buttons. OnActivityResult stores the chosen positions and ids in fields that the next
 * picker launch and the send handler read. Every exit goes through OnBack, which returns Ok with
 * messageSent and NewDiscussId so the caller can refresh its list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Java.Lang;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Briteria.Common;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Utils;
using static Briteria.BusinessLogic.RepoManager;
using rides.protocol;

namespace Briteria.UserInterface.Pages
{
    [Activity(Label = "New Messages", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]
    class MessageNew : UActivity
    {
        /// <summary>
        /// Recipient row; its text is the joined recipient names, or the select-all label.
        /// </summary>
        private UGen_ListItemButton _SelectSubject;
        private UGen_GroupButtons _GroupButtons;
        /// <summary>
        /// Positions picked in SelectSubject, sent back on the next launch so the earlier choice is
        /// preselected; Java Integer is the element type that PutIntegerArrayListExtra takes.
        /// </summary>
        private List<Integer> _SelectSubjects = new List<Integer>();
        /// <summary>
        /// User ids picked in SelectSubject; only the new-discussion branch of the send handler
        /// reads them.
        /// </summary>
        private List<int> ReceiversId = new List<int>();

        /// <summary>
        /// Becomes true only after a successful send and reaches the caller as
        /// "RefreshMessageList".
        /// </summary>
        private bool messageSent = false;
        /// <summary>
        /// Set only by CreateDiscussion; stays null on replies and cancels.
        /// </summary>
        private int? NewDiscussId = null;

        protected override int TopLayoutResourceId()
        {
            return Resource.Layout.UTop_Page;
        }

        /// <summary>
        /// The previousPage argument is not read: every call returns Result.Ok with the current
        /// state and finishes the activity.
        /// </summary>
        public override void OnBack(string previousPage = null)
        {
            Intent intent = new Intent();
            intent.PutExtra("PreviousPage", "MessageNew");
            intent.PutExtra("Transition", (int)RRConstants.Transition.LeftToRight);
            intent.PutExtra("RefreshMessageList", messageSent);
            // A value of -1 tells the caller that no discussion was created.
            intent.PutExtra("DiscussionCreatedId", NewDiscussId.HasValue ? NewDiscussId.Value : -1);
            SetResult(Result.Ok, intent);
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
            // Registers this activity as the application's current one before anything else in
            // setup runs.
            var app = (UnhandledExceptionApplication)this.Application;
            app.CurrentActivity = this;

            base.OnCreate(bundle);
            SetContentView(Resource.Layout.MessageNew);
            // The caller must supply "MessageNewPath"; ToList on a missing list extra would throw.
            Init(Intent.GetStringArrayListExtra("MessageNewPath").ToList<string>());

            this.Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
            this.RequestedOrientation = ScreenOrientation.Portrait;

            var recipients = string.Empty;
            int? discussionId = null;
            var creatorName = string.Empty;
            var Recipients = new List<string>();
            // "PreviousPage" must always be present, since Equals is called on it directly. In
            // reply mode a missing "DiscussionId" falls back to 0.
            if (Intent.GetStringExtra("PreviousPage").Equals("MessageView"))
            {
                discussionId = Intent.GetIntExtra("DiscussionId", 0);
                creatorName = Intent.GetStringExtra("CreatorName");
                Recipients = new List<string>(Intent.GetStringArrayListExtra("Recipients").ToList<string>());
                // Joins names with a trailing separator, e.g. ["u1","u2"] gives "u1; u2; ".
                recipients = Recipients.Aggregate(recipients, (current, rec) => current + rec + "; ");
            }

            _SelectSubject = new UGen_ListItemButton(this);
            _SelectSubject.Init(FindViewById<LinearLayout>(Resource.Id.MessageNew_Receiver), true);
            _SelectSubject.SetImageArrow(Resource.Drawable.IxmeniaWhiteArrowImage);
            _SelectSubject.Set(recipients, AppResources.MessageNew_send_to, true);
            _SelectSubject.SetSeparatorSize(0, 0);
            var _RecipientsLayout = ((LinearLayout)_SelectSubject.View);
            // Hides the recipient row when replying to a discussion created by another user, or
            // when "IsDiscussion" is false (it defaults to true).
            if ((!creatorName.Equals(AppSettings.CurrentUser.Username)
                && Intent.GetStringExtra("PreviousPage").Equals("MessageView"))
                || !Intent.GetBooleanExtra("IsDiscussion", true))
            {
                _RecipientsLayout.Visibility = ViewStates.Gone;
            }
            _RecipientsLayout.Click += async (s, arg) =>
            {
                var sensorIntent = new Intent(this, typeof(SelectSubject));

                var subjects = new List<string>();
                var categories = new List<string>();
                categories.Add(AppResources.MainMenu_Category_path_messages);
                sensorIntent.PutStringArrayListExtra("SelectSubject_Path", categories);
                sensorIntent.PutExtra("PreviousPage", "MessageNew");
                /*
                 * recupero tutte gli utenti dell'associazione
                 */
                var users = await UILockManager.Execute(UserRepository.GetUserList());
                // A reply by the discussion's creator lists only users who are not the current
                // user and not already recipients, matched by username.
                if (Intent.GetStringExtra("PreviousPage").Equals("MessageView")
                    && creatorName.Equals(AppSettings.CurrentUser.Username) && users != null)
                {
                    foreach (var u in users)
                    {
                        if (u.UserId is int && u.Username != null && u.UserId != AppSettings.CurrentUser.UserId
                            && !Recipients.Exists(r => r.Equals(u.Username)))
                        {
                            // Each user adds five consecutive strings to the flat list: id, photo
                            // attachment id or empty, username, first name, last name.
                            subjects.AddRange(new List<string>
                        {
                            u.UserId.ToString(),
                            u.Photo != null ? u.Photo.AttachmentId.ToString() : string.Empty,
                            u.Username ?? string.Empty,
                            u.FirstName ?? string.Empty,
                            u.LastName ?? string.Empty
                        });
                        }
                    }
                }
                else if (Intent.GetStringExtra("PreviousPage").Equals("MessagesInOut") && users != null)
                {
                    foreach (var u in users)
                    {
                        if (u.UserId is int && u.Username != null && u.UserId != AppSettings.CurrentUser.UserId
                            && u.UserProfile != UserProfile.Administrator)
                        {
                            subjects.AddRange(new List<string>
                        {
                            u.UserId.ToString(),
                            u.Photo != null ? u.Photo.AttachmentId.ToString() : string.Empty,
                            u.Username ?? string.Empty,
                            u.FirstName ?? string.Empty,
                            u.LastName ?? string.Empty
                        });
                        }
                    }
                }
                sensorIntent.PutStringArrayListExtra("SelectSubject_Subjects", subjects);
                // Just one at minimum
                sensorIntent.PutExtra("SelectSubject_MinSelectedItems", 1);
                // Quite all at maximum
                sensorIntent.PutExtra("SelectSubject_MaxSelectedItems", subjects.Count);
                sensorIntent.PutExtra("SelectSubjectUseAll", true);
                // Hands back the positions from the previous pick, or an empty list before any
                // pick.
                sensorIntent.PutIntegerArrayListExtra("SelectSubject_SelectedPositions", _SelectSubjects);

                // Request code 0 is not checked in OnActivityResult; the "ReturnedPage" extra
                // identifies the reply.
                StartActivityForResult(sensorIntent, 0);
                OverridePendingTransition(Resource.Animation.anim_forward_in, Resource.Animation.anim_forward_out);
            };
            // Replies take no subject (AddMessage has no subject argument), so the subject field
            // is hidden.
            if (Intent.GetStringExtra("PreviousPage").Equals("MessageView"))
            {
                var subjEdit = FindViewById<EditText>(Resource.Id.MessageNew_Subject);
                subjEdit.Visibility = ViewStates.Gone;
            }

            _GroupButtons = new UGen_GroupButtons(ApplicationContext);
            _GroupButtons.Init(FindViewById<LinearLayout>(Resource.Id.MessageNew_GroupButtons), true);
            _GroupButtons.SetNumberCols(2);

            var btnSend = new Button(this);
            btnSend.Text = AppResources.ButtonGeneric_send;
            btnSend.Click += async (o, e) =>
            {
                var message = FindViewById<EditText>(Resource.Id.MessageNew_MessageString).Text;
                var subId = FindViewById<EditText>(Resource.Id.MessageNew_Subject).Text;
                // A new discussion needs non-empty text, a subject and at least one picked
                // receiver.
                if (Intent.GetStringExtra("PreviousPage").Equals("MessagesInOut"))
                {
                    if (!message.Equals(string.Empty) && !subId.Equals(string.Empty) && ReceiversId != null
                        && ReceiversId.Count > 0)
                    {
                        NewDiscussId = await UILockManager.Execute(
                            MessageRepository.CreateDiscussion(subId, message, ReceiversId, null)
                        );
                        // A null id means creation failed; the page stays open so the user can
                        // retry.
                        if (NewDiscussId.HasValue)
                        {
                            messageSent = true;
                            OnBack();
                        }
                        else
                        {
                            Toast.MakeText(this, AppResources.Msg_MessageNew_error_retry_cancel, ToastLength.Short).Show();
                        }
                    }
                    else
                    {
                        Toast.MakeText(this, AppResources.Msg_MessageNew_missing_data, ToastLength.Short).Show();
                    }
                }
                else if (
                    (!string.IsNullOrEmpty(message)
                        && discussionId.HasValue
                        && await UILockManager.Execute(
                            MessageRepository.AddMessage(discussionId.Value, message)
                        )
                    )
                )
                {
                    messageSent = true;
                    OnBack();
                }
                else
                {
                    // The generic retry text is kept when AddMessage returned false. Otherwise: no
                    // text and no discussion gives missing text and recipient, no text only gives
                    // missing text, no discussion only gives missing recipient.
                    string errorMessage = AppResources.Msg_MessageNew_error_retry_cancel;
                    if (string.IsNullOrEmpty(message))
                    {
                        if (!discussionId.HasValue)
                        {
                            errorMessage = AppResources.Msg_MessageNew_missing_text_recipient;
                        }
                        else
                        {
                            errorMessage = AppResources.Msg_MessageNew_missing_text;
                        }
                    }
                    else if (!discussionId.HasValue)
                    {
                        errorMessage = AppResources.Msg_MessageNew_missing_recipient;
                    }
                    Toast.MakeText(this, errorMessage, ToastLength.Short).Show();
                }
            };
            _GroupButtons.Set(btnSend);

            var btnCancel = new Button(this);
            btnCancel.Text = AppResources.ButtonGeneric_cancel;
            btnCancel.Click += (o, e) =>
            {
                OnBack();
            };
            _GroupButtons.Set(btnCancel);

            LocalizeResources();
        }

        /// <summary>
        /// Sets hint texts from AppResources for the message and subject fields.
        /// </summary>
        private void LocalizeResources()
        {
            FindViewById<EditText>(Resource.Id.MessageNew_MessageString).Hint = AppResources.MessageNew_message_wmk;
            FindViewById<EditText>(Resource.Id.MessageNew_Subject).Hint = AppResources.MessageNew_object_wmk;
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // On Ok, data is read without a null check; "ReturnedPage" is compared ignoring case.
            if ((int)resultCode == (int)Result.Ok && string.Equals(data.GetStringExtra("ReturnedPage"), "SelectSubject", StringComparison.CurrentCultureIgnoreCase))
            {
                _SelectSubjects.Clear();
                // The field is replaced by the returned list, not merged with the old one.
                _SelectSubjects = data.GetIntegerArrayListExtra("SelectSubject_SelectedPositions").ToList<Integer>();
                var _RecipientsId = data.GetIntegerArrayListExtra("SelectSubject_SelectedIds").ToList<Integer>();
                ReceiversId.Clear();
                // Converts the Java Integer ids to int, replacing any earlier selection.
                ReceiversId.AddRange(_RecipientsId.ConvertAll(Convert.ToInt32));
                var recipients = data.GetStringArrayListExtra("SelectSubject_SelectedDescriptions").ToList<string>();
                // When the first description is the select-all label, the row shows that label
                // instead of each name.
                if (recipients.Count > 0 && recipients[0].Equals(AppResources.MessageCommon_select_all_subjects))
                {
                    _SelectSubject.Set(AppResources.MessageCommon_select_all_subjects, AppResources.MessageCommon_select_subjects, true);
                }
                else if (recipients != null && recipients.Count > 0)
                {
                    // Trims and joins names, e.g. [" a ","b"] gives "a;b;".
                    var resultArrayT = recipients.Aggregate(string.Empty, (current, sub) => current + sub.Trim() + ";");
                    _SelectSubject.Set(resultArrayT, AppResources.MessageCommon_select_subjects, true);
                }
            }
            // Runs for any returned data, including a cancelled picker that still sends data.
            if (data != null)
            {
                GuiHelper.ExecuteTransition(this, data);
                // When the child reports that it is heading to MainMenu, this page also closes, so
                // the return continues down the stack.
                if (data.GetStringExtra("PreviousPage") == "MainMenu")
                {
                    OnBack("MainMenu");
                }
            }
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // Back calls OnBack and then still passes the key to the base handler.
            switch (keyCode)
            {
                // Back
                case Keycode.Back:
                    OnBack();
                    break;
            }

            return base.OnKeyDown(keyCode, e);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Consumes every touch that reaches the activity without acting on it.
            return true;
        }
        #region GestureDetector.IOnGestureListener
        /// <summary>
        /// Returns true and does nothing else.
        /// </summary>
        public bool OnDown(MotionEvent e)
        {
            return true;
        }

        /// <summary>
        /// Returns true without acting on the fling.
        /// </summary>
        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            return true;
        }

        /// <summary>
        /// Empty body: long presses do nothing.
        /// </summary>
        public void OnLongPress(MotionEvent e)
        {
        }

        /// <summary>
        /// Returns true without acting on the scroll.
        /// </summary>
        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            return true;
        }

        /// <summary>
        /// Empty body: show-press events do nothing.
        /// </summary>
        public void OnShowPress(MotionEvent e)
        {
        }

        /// <summary>
        /// Returns true without acting on the tap.
        /// </summary>
        public bool OnSingleTapUp(MotionEvent e)
        {
            return true;
        }
        #endregion
    }
}
