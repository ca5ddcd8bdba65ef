/*
 * Compose screen for the messages area: it either starts a new discussion with a subject and
 * recipients or adds a reply to an existing one, depending on the "PreviousPage" extra
 * ("MessagesInOut" or "MessageView"). The recipient button opens SelectSubject with a flat list of
 * candidate users. OnActivityResult stores the picked ids in ReceiversId and the checked rows in
 * _SelectSubjects, and the SEND handler reads them later. A successful send sets messageSent and,
 * for a new discussion, NewDiscussId; OnBack returns both to the caller in the result intent.
 */
namespace Briteria.Resources.Pages
{
    using global::Android.App;
    using global::Android.Content;
    using global::Android.Content.PM;
    using global::Android.Net;
    using global::Android.OS;
    using global::Android.Views;
    using global::Android.Views.Animations;
    using global::Android.Widget;
    using global::Java.Lang;
    using Briteria.BusinessLogic.RepoManager;
    using Briteria.Resources.Pages;
    using Briteria.Resources.UserControls;
    using Briteria.UserInterface.Resources.Receivers;
    using Briteria.UserInterface.Resources.Utility;
    using Briteria.UserInterface.Resources.pages;
    using Briteria.Utils;
    using rides.protocol;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Logger;
    using Briteria.DataLogic;
    using Logger.Contract;
    using Briteria.DataLogic.Asynchronous;
    using Briteria.BusinessLogic.Contracts;
    using Briteria.BusinessLogic.Repositories.Receivers;

    [Activity(Label = "New Messages", Icon = "@drawable/BriteriaLogo", Theme = "@style/Theme.NoTitle")]
    class MessageNew : UActivity
    {
        /// <summary>
        /// Recipient row showing who the message goes to; for a new discussion it also launches
        /// recipient selection.
        /// </summary>
        private UGen_ListItemButton _SelectSubject;
        private UGen_GroupButtons _GroupButtons;
        /// <summary>
        /// Positions last checked in SelectSubject, sent back with each launch so the earlier
        /// choice shows as checked again.
        /// </summary>
        private List<Java.Lang.Integer> _SelectSubjects = new List<Java.Lang.Integer>();
        /// <summary>
        /// Becomes true only after a send succeeds; OnBack reports it as RefreshMessageList.
        /// </summary>
        private bool messageSent = false;
        /// <summary>
        /// Id returned by CreateDiscussion; stays null for replies and failed sends.
        /// </summary>
        private int? NewDiscussId = null;
        /// <summary>
        /// User ids picked in SelectSubject; a new discussion cannot be sent while this is empty.
        /// </summary>
        private List<int> ReceiversId = new List<int>();

        protected override int TopLayoutResourceId() { return Resource.Layout.MessageNewPage_TopLayout; }

        // back the intent with the answer
        public override void OnBack(string previousPage = null)
        {
            // OnBack is the single exit: SEND, CANCEL and the Back key all go through it, so the
            // caller always gets these extras, with -1 when no discussion was created.
            Intent returnIntent = new Intent();
            returnIntent.PutExtra("PreviousPage", "MessageNew");
            returnIntent.PutExtra("Translation", "LeftToRight");

            returnIntent.PutExtra("RefreshMessageList", messageSent);
            returnIntent.PutExtra("DiscussionCreatedId", (NewDiscussId == null) ? -1 : (int)NewDiscussId);

            SetResult(Result.Ok, returnIntent);
            Finish();
        }

        protected override void OnResume()
        {
            // The base class runs first, then Receivers.BR gets this activity on every resume,
            // including a return from SelectSubject.
            base.OnResume();

            // Update Receivers Activity context 
            Briteria.UserInterface.Resources.Receivers.Receivers.BR.updateReceiverContext(this);

            // update network status
            this.refreshNetworkStatus();
        }

        /// <summary>
        /// The activity registers itself as the application's current activity before
        /// base.OnCreate, then locks portrait orientation and keeps the soft keyboard visible.
        /// </summary>
        protected override async void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)Application).CurrentActivity = this;
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.MessageNew);

            // set path
            Init(Intent.GetStringArrayListExtra("MessageNewPath").ToList());
            // special style for the window
            this.Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
            // style : no rotate !
            RequestedOrientation = ScreenOrientation.Portrait;

            // get parameters
            var recipients = "";
            // For a new discussion these defaults stay as they are; discussionId left null is what
            // sends SEND down the new-discussion branch's counterpart checks.
            var discussionId = default(int?);
            var creatorName = string.Empty;
            var recipientsList = new List<string>();

            if (Intent.GetStringExtra("PreviousPage").Equals("MessageView"))
            {
                // A missing DiscussionId extra yields 0, not null, so in the reply path
                // discussionId always has a value.
                discussionId = Intent.GetIntExtra("DiscussionId", 0);
                creatorName = Intent.GetStringExtra("CreatorName");
                recipientsList = Intent.GetStringArrayListExtra("Recipients").ToList();
                // Recipient names are joined with "; " for the label, e.g. ["ann","bob"] gives
                // "ann; bob; ".
                foreach (var recipient in recipientsList) recipients += recipient + "; ";
            }

            // define action for SelectSubject button
            _SelectSubject = new UGen_ListItemButton(this);
            _SelectSubject.Init(FindViewById<LinearLayout>(Resource.Id.MessageNewPage_SelectSubBtn), true);

            _SelectSubject.SetImageArrow(Resource.Drawable.MessageNewRight);
            // The "To" row starts with the existing recipients when replying and with an empty
            // string for a new discussion.
            _SelectSubject.Set(recipients, "To", true);
            _SelectSubject.SetSeparatorSize(0, 0);
            // The row is hidden when replying to a discussion the current user did not create, or
            // when IsDiscussion is false. IsDiscussion defaults to true, so a missing extra leaves
            // the row visible.
            var selectSubjBtn = (LinearLayout)_SelectSubject._View;

            // conditions to view selectsubject
            if ((!creatorName.Equals(RRConfig.SessionToken.User.Username) && Intent.GetStringExtra("PreviousPage").Equals("MessageView"))
                || !Intent.GetBooleanExtra("IsDiscussion", true))
                selectSubjBtn.Visibility = ViewStates.Gone;

            selectSubjBtn.Click += async (s, arg) =>
            {
                var receiversId = new List<string>();
                var selectSubjectPath = new List<string>();

                var IntSelect = new Intent(this, typeof(SelectSubject));
                selectSubjectPath.Add("Messages");
                IntSelect.PutStringArrayListExtra("SelectSubjectPath", selectSubjectPath);
                IntSelect.PutExtra("PreviousPage", "MessageNew");
                // The user list is fetched again on each click, wrapped by UILockManager.
                var userInternals = await UILockManager.Execute(UserRepository.GetUserList());

                // A reply by the discussion's creator offers only users who are not already
                // recipients (matched by username), leaving out the current user.
                if (Intent.GetStringExtra("PreviousPage").Equals("MessageView") && creatorName.Equals(RRConfig.SessionToken.User.Username))

                    if (userInternals != null)
                        foreach (var u in userInternals)
                        {
                            // Each accepted user adds five consecutive strings: id, photo
                            // attachment id or empty, username, first name, last name. Two users
                            // therefore give a ten-entry list.
                            if (u.Username != null && u.UserId != RRConfig.SessionToken.User.UserId && !recipientsList.Exists(r => r.Equals(u.Username)))
                                receiversId.AddRange(new List<string>
                                {
                                    u.UserId.ToString(),
                                    u.Photo != null ? u.Photo.AttachmentId.ToString() : string.Empty,
                                    u.Username ?? string.Empty,
                                    u.FirstName ?? string.Empty,
                                    u.LastName ?? string.Empty
                                });
                        }

                // A new discussion offers every other user that has a UserProfile; existing
                // recipients play no part.
                if (Intent.GetStringExtra("PreviousPage").Equals("MessagesInOut"))
                    if (userInternals != null)
                        foreach (var u in userInternals)
                        {
                            if (u.Username != null && u.UserId != RRConfig.SessionToken.User.UserId && u.UserProfile != default(UserProfile))
                                receiversId.AddRange(new List<string>
                                {
                                    u.UserId.ToString(),
                                    u.Photo != null ? u.Photo.AttachmentId.ToString() : string.Empty,
                                    u.Username ?? string.Empty,
                                    u.FirstName ?? string.Empty,
                                    u.LastName ?? string.Empty
                                });
                        }

                IntSelect.PutStringArrayListExtra("SelectSubjectSubjects", receiversId);
                // At least one entry must be checked before SelectSubject returns a selection.
                IntSelect.PutExtra("SelectSubjectMinSelectedChecked", 1);
                IntSelect.PutExtra("SelectSubjectMaxSelectedChecked", receiversId.Count);
                IntSelect.PutExtra("SelectSubjectUseAll", true);
                // Passes the previously checked positions so reopening the picker keeps earlier
                // choices.
                IntSelect.PutIntegerArrayListExtra("ListPositionSelectSubject", _SelectSubjects);
                // Request code 0; OnActivityResult does not check it and relies on the returned
                // PreviousPage extra instead.
                StartActivityForResult(IntSelect, 0);
                OverridePendingTransition(Resource.Animation.RightIn, Resource.Animation.LeftOut);
            };

            // The subject field is hidden for replies because only CreateDiscussion uses a
            // subject.
            if (Intent.GetStringExtra("PreviousPage").Equals("MessageView"))
                this.FindViewById<EditText>(Resource.Id.MessageNewPage_SubjectText).Visibility = ViewStates.Gone;

            // group of buttons
            _GroupButtons = new UGen_GroupButtons(ApplicationContext);
            _GroupButtons.Init(FindViewById<LinearLayout>(Resource.Id.MessageNewPage_BottomButtons), true);
            // Two columns hold SEND and CANCEL side by side, in the order they are added.
            _GroupButtons.SetNumberCols(2);
            // buttons
            var sendButtonMessageNew = new Button(this) { Text = "SEND" };
            sendButtonMessageNew.Click += async (o, e) =>
            {
                // Text is read when SEND is tapped, not when the page opens.
                var message = FindViewById<EditText>(Resource.Id.MessageNewPage_MessageText).Text;
                var subject = FindViewById<EditText>(Resource.Id.MessageNewPage_SubjectText).Text;
                if (Intent.GetStringExtra("PreviousPage").Equals("MessagesInOut"))
                {
                    // A new discussion needs a non-empty message and subject and at least one
                    // receiver picked in SelectSubject; otherwise only a toast is shown.
                    if (!message.Equals(string.Empty) && !subject.Equals(string.Empty) && this.ReceiversId != null && this.ReceiversId.Count > 0)
                    {
                        // CreateDiscussion gives a nullable id, and null is treated as failure,
                        // keeping the page open for a retry.
                        this.NewDiscussId = await this.UILockManager.Execute(MessageRepository.CreateDiscussion(subject, message, this.ReceiversId, null));

                        if (this.NewDiscussId != null)
                        {
                            messageSent = true;
                            OnBack();
                        }
                        else
                            Android.Widget.Toast.MakeText(this, @"Error during message sending. Retry or cancel", ToastLength.Short).Show();
                    }
                    else
                        Android.Widget.Toast.MakeText(this, @"Missing object, text or recipients", ToastLength.Short).Show();
                }
                else
                {
                    // A reply needs both a message and a discussion id; AddMessage's boolean
                    // result decides between closing the page and showing an error.
                    var sent = message != null && discussionId != null ? await this.UILockManager.Execute(MessageRepository.AddMessage(discussionId.Value, message)) : false;
                    if (sent)
                    {
                        messageSent = true;
                        OnBack();
                    }
                    else
                    {
                        // The error text is built from the failing checks, and the last check
                        // replaces it with the generic retry message.
                        string sentText = @"Error: ";
                        if (message.Equals(string.Empty))
                            sentText += " text message missing";
                        if (discussionId == null)
                            sentText += ", recipients missing";
                        if (message.Equals(string.Empty) && discussionId != null)
                            sentText = @"Error during message sending. Retry or cancel";
                        Android.Widget.Toast.MakeText(this, sentText, ToastLength.Short).Show();
                    }
                }
            };

            _GroupButtons.Set(sendButtonMessageNew);

            var cancelButtonMessageNew = new Button(this) { Text = "CANCEL" };
            // Cancel closes through OnBack with the current messageSent value, false unless a send
            // already succeeded.
            cancelButtonMessageNew.Click += (s, arg) => OnBack();
            _GroupButtons.Set(cancelButtonMessageNew);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Only a confirmed result from SelectSubject updates the recipients; a cancelled
            // picker keeps the previous selection.
            if (resultCode == Result.Ok && data.GetStringExtra("PreviousPage").Equals("SelectSubject"))
            {
                _SelectSubjects.Clear();
                // Row positions are replaced as a whole, so a fresh selection never merges with
                // the old one.
                _SelectSubjects = data.GetIntegerArrayListExtra("ListPositionSelectSubject").ToList();
                var idsSelectSubject = data.GetIntegerArrayListExtra("ListIdsSelectSubject").ToList();
                ReceiversId.Clear();
                // Java Integer ids are converted to int for MessageRepository.CreateDiscussion.
                ReceiversId.AddRange(idsSelectSubject.ConvertAll(new System.Converter<Integer, int>(Convert.ToInt32)));

                var _Subjects = data.GetStringArrayListExtra("ListSelectSubjects").ToList();

                // An "ALL" first entry shows ALL on the row; otherwise names are trimmed and
                // joined with ";", e.g. [" ann","bob "] gives "ann;bob;". The row label becomes
                // "SUBJECTS:" either way.
                if (_Subjects.Count > 0 && _Subjects[0].Equals(@"ALL"))
                    _SelectSubject.Set(@"ALL", @"SUBJECTS:", true);
                else if (_Subjects != null && _Subjects.Count > 0)
                {
                    var sendto = _Subjects.Aggregate(string.Empty, (current, sub) => current + sub.Trim() + ";");
                    _SelectSubject.Set(sendto, @"SUBJECTS:", true);
                }
            }
            // For any returned data, the Translation extra picks the slide animation back into
            // this page.
            if (data != null) // special animation management
            {
                if (data.GetStringExtra("Translation").ToString().CompareTo("TopToBottom") == 0)
                    OverridePendingTransition(Resource.Animation.SlideInTop, Resource.Animation.SlideOutTop);
                else if (data.GetStringExtra("Translation").ToString().CompareTo("LeftToRight") == 0)
                    OverridePendingTransition(Resource.Animation.SlideInLeft, Resource.Animation.SlideOutRight);

                // restart if we are sent out from mainactivity
                if (data.GetStringExtra("PreviousPage") == "MainMenu")
                    OnBack(@"MainMenu");
            }
        }
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // Back finishes through OnBack so the caller still gets its result extras; the base
            // handler is still called afterwards.
            if (keyCode == Keycode.Back)
                OnBack();
            return base.OnKeyDown(keyCode, e);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Every touch on the activity itself is reported as handled.
            return true;
        }

        /// <summary>
        /// These gesture callbacks report events as handled and take no action.
        /// </summary>
        public bool OnDown(MotionEvent e) { return true; }
        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) { return true; }
        public void OnLongPress(MotionEvent e) { }
        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) { return true; }
        public void OnShowPress(MotionEvent e) { }
        public bool OnSingleTapUp(MotionEvent e) { return true; }
    }

}
