/*
 * Shows one discussion as a list of chat bubbles, newest first, and lets the user page in older
 * messages, reply, and pick up new ones. OnCreate fetches the discussion through getMessages,
 * builds bubbles for the first page and binds them to a UGen_BoubbleMessage adapter. The
 * load-older control calls loadMessages for the next page. UpdateMessage and OnActivityResult
 * refetch the discussion and put new messages at the top. Every message turned into a bubble is
 * also marked read. The fields index, numMessage and messageToBeShown carry the paging position
 * between these calls, and msges is the shared staging list each batch passes through.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using Logger.Contracts;
using Logger.Implementation;
using Briteria.BusinessLogic;
using Briteria.DataBuffer;
using Briteria.DataLogic;
using Briteria.DataLogic.ServiceProxy;
using Briteria.Resources.UserControls;
using Briteria.UIEntities;
using Briteria.UIEntities.Entities;
using Briteria.UserInterface.Resources.pages;
using Briteria.UserInterface.Resources.receivers;
using Briteria.UserInterface.Resources.usercontrols;
using Briteria.Utils;
using rides.protocol;
using Briteria.UserInterface.Resources.Receivers;

namespace Briteria.Resources.Pages
{
    /// <summary>
    /// Portrait-only screen; the activity that starts it supplies the path, the discussion id, the
    /// message type and the creator's name and photo as intent extras.
    /// </summary>
    [Activity(Label = "MessageView", Icon = "@drawable/BriteriaLogo", Theme = "@style/Theme.NoTitle")]
    class MessageView : UActivity
    {
        private UGen_BoubbleMessage adapter;
        private ListView bubbleListView;
        private EditText ipsum, editText1;
        /// <summary>
        /// messageToBeShown counts messages shown or requested so far; index is the position in
        /// disc.Messages of the next older message to load; numMessage is the message count at the
        /// last fetch, used to tell how many new messages have arrived since.
        /// </summary>
        private int messageToBeShown , index , numMessage;
        /// <summary>
        /// Id of the shown discussion, taken from the "MessageId" extra; UpdateMessage compares
        /// incoming ids against it.
        /// </summary>
        public int dscId;
        private Boubble boubble;
        /// <summary>
        /// Staging list: each loader fills it, the result is handed to the adapter, and then it is
        /// emptied for the next batch.
        /// </summary>
        private List<Boubble> msges;
        private Discussion disc;

        protected override int TopLayoutResourceId()
        {
            return Resource.Id.messages_top;
        }

        /// <summary>
        /// Returns Ok with PreviousPage and Translation extras so the calling screen can choose its
        /// animation, the same extras this class reads from its own children in OnActivityResult;
        /// the previousPage argument is not used.
        /// </summary>
        public override void OnBack(string previousPage = null)
        {
            var intent = new Android.Content.Intent();
            intent.PutExtra("PreviousPage", "MessageView");
            intent.PutExtra("Translation", "LeftToRight");
            this.SetResult(Result.Ok, intent);            
            this.Finish();
        }

        /// <summary>
        /// Runs on every return to the foreground, so Receivers.BR is given this activity again
        /// after another screen was on top, and the network status is redrawn.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            Receivers.BR.updateReceiverContext(this);
            refreshNetworkStatus();
        }

        protected override async void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)this.Application).CurrentActivity = this;
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.messageview);
            Init(Intent.GetStringArrayListExtra("MessageViewPath").ToList());

            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            RequestedOrientation = ScreenOrientation.Portrait;

            var msgIdListForSwipe = Intent.GetIntegerArrayListExtra("MessageIdListForSwipe").ToList();

            var MessageType = Intent.GetStringExtra("MessageType");
            // Defaults to 0 when the extra is missing.
            this.dscId = Intent.GetIntExtra("MessageId", 0);
            var CreatorPhotoAttachPath = Intent.GetStringExtra("CreatorPhotoAttachPath");
            var CreatorName = Intent.GetStringExtra("CreatorName");

            bubbleListView = FindViewById<ListView>(Resource.Id.listView);
            var linearLayout = FindViewById<LinearLayout>(Resource.Id.loading_Messages);
            // The load-older bar stays hidden unless the discussion holds more than one page.
            linearLayout.Visibility = ViewStates.Gone;
            
            messageToBeShown = RRConstants.MaxMessagePerPage;

            boubble = new Boubble();
            msges = new List<Boubble>();

                // Awaited so that disc and msges are filled before the views below read them; if
                // the fetch yields no discussion, disc stays null and none of the list, link or
                // reply setup runs.
                await UILockManager.Execute(getMessages());
                if (!string.IsNullOrEmpty(CreatorPhotoAttachPath))
                    this.FindViewById<ImageView>(Resource.Id.creatorPhoto).SetImageURI(Android.Net.Uri.Parse(CreatorPhotoAttachPath));
                else
                    this.FindViewById<ImageView>(Resource.Id.creatorPhoto).SetImageResource(Resource.Drawable.define);

                var link = string.Empty;

                // For forum threads the title is prefixed with the ride description or, without a
                // ride, the category description followed by ": ".
                if (MessageType.Equals("Forum") && disc != null)
                    link = disc.Ride != null ? disc.Ride.Description : disc.Category.Description + ": ";

                if (disc != null)
                {
                    this.FindViewById<TextView>(Resource.Id.linktitle).SetText(link + disc.DiscussionObject, TextView.BufferType.Normal);

                    // The adapter is given the discussion's total message count along with the
                    // first page of bubbles.
                    adapter = new UGen_BoubbleMessage(this, msges, disc.Messages.Count);

                    bubbleListView.Adapter = adapter;

                    // msges is reused by later loads, so it is emptied once its bubbles are with
                    // the adapter.
                    msges.Clear();

                    this.FindViewById<ImageView>(Resource.Id.linkBtn).SetImageResource(Resource.Drawable.gps_incognito);

                    var OldMessInfo = new TextView(this);

                    if (disc.Messages.Count > RRConstants.MaxMessagePerPage)
                    {
                        // Remaining older messages, clamped at zero. With 45 messages and a page
                        // size of 20, this shows 25.
                        int messageLeft = disc.Messages.Count - messageToBeShown < 0 ? 0 : disc.Messages.Count - messageToBeShown;
                        linearLayout.Visibility = ViewStates.Visible;

                        OldMessInfo.SetText("Load older messages ( " + messageLeft + " )", TextView.BufferType.Normal);
                        linearLayout.AddView(OldMessInfo);
                        OldMessInfo.Gravity = GravityFlags.Center;
                        linearLayout.SetGravity(GravityFlags.Center);
                    }

                    linearLayout.Clickable = true;
                    // Each click loads one more page from index and grows messageToBeShown by that
                    // page's size. Continuing the 45-message example: the first click gives 40
                    // shown and 5 left, the second gives 45 and 0, which disables and hides the
                    // bar.
                    linearLayout.Click += async (s, arg) => 
                    {
                        await UILockManager.Execute(loadMessages());
                        messageToBeShown += msges.Count;

                        int messToBeShownCountr = disc.Messages.Count - messageToBeShown < 0 ? 0 : disc.Messages.Count - messageToBeShown;

                        if (messToBeShownCountr == 0)
                        {
                            linearLayout.Clickable = false;
                            OldMessInfo.Text = string.Empty;
                            linearLayout.Visibility = ViewStates.Gone;
                        }

                        OldMessInfo.SetText("Load older messages ( " + messToBeShownCountr + " )", TextView.BufferType.Normal);
                        adapter.add(msges);
                        msges.Clear();
                        adapter.NotifyDataSetChanged();
                    };

                    this.FindViewById<ImageView>(Resource.Id.linkBtn).Clickable = true;
                    // Opens MessageNew to reply. The recipients are every distinct receiver
                    // username found in the discussion, minus the signed-in user. The result comes
                    // back to OnActivityResult with request code 0.
                    this.FindViewById<ImageView>(Resource.Id.linkBtn).Click += (s, arg) =>
                    {                       
                        List<string> reciptList = new List<string>();
                        foreach (var item in disc.Messages)
                            foreach (var rec in item.Receivers)
                                if (!reciptList.Exists(recip => recip.Equals(rec.Username)) && rec.UserId != RRConfig.SessionToken.User.UserId)
                                    reciptList.Add(rec.Username);

                                var i = new Intent(this, typeof(MessageNew));
                                var titles = new List<string>();
                                titles.Add("Messages");
                                i.PutStringArrayListExtra("MessageNewPath", titles);
                                i.PutExtra("PreviousPage", "MessageView");
                                i.PutStringArrayListExtra("Recipients", reciptList);
                                i.PutExtra("DiscussionId", disc.DiscussionId);
                                i.PutExtra("CreatorName", CreatorName);
                                i.PutExtra("IsDiscussion", MessageType.Equals("Discussion"));
                                this.StartActivityForResult(i,0);
                                this.OverridePendingTransition(Resource.Animation.TopToBottom, Resource.Animation.BottomToTop);
                    };
                }    
        }

        /// <summary>
        /// Builds bubbles for at most one page of messages, starting at index and stopping at the
        /// end of the list. Each message is marked read, and index moves past the page. Only
        /// messages whose sender has a photo attachment get a thumbnail.
        /// </summary>
        private async Task<bool> loadMessages() 
        {
            int i = 0;
            while (i + index < disc.Messages.Count && i < RRConstants.MaxMessagePerPage)
            {
                var mess = disc.Messages[i + index];
                boubble = new Boubble();
               

                if (mess.Sender.Photo.AttachmentId != 0)
                    boubble.setBoubble(mess.Sender.UserId == RRConfig.SessionToken.User.UserId, mess.Text, await RepoManager.ActivityAttachmentRepository.GetThumbnail(mess.Sender.Photo.AttachmentId), mess.Sender.Username, mess.SendDate.ToString(),disc.Messages[index + i].Read);
                else
                    boubble.setBoubble(mess.Sender.UserId == RRConfig.SessionToken.User.UserId, mess.Text, string.Empty, mess.Sender.Username, mess.SendDate.ToString(),disc.Messages[index+i].Read);

                msges.Add(boubble);
                await RepoManager.MessageRepository.SetMessageRead(disc.Messages[index + i].MessageId);
                i++;
            }
            index+=i;
            return true;
        }

        /// <summary>
        /// Reacts to a list of discussion ids. If this discussion is among them, it refetches it
        /// and pushes every still-unread message to the top of the adapter.
        /// </summary>
        public async void UpdateMessage(List<Java.Lang.Integer> _discussIds)
        {
            if (_discussIds.Exists(d => System.Convert.ToInt32(d) == dscId))
            {

                this.disc = await RepoManager.MessageRepository.GetMessageDetails(dscId);
                if (disc != null)
                {
                    // New messages arrive at the front of the list, so index moves by the number
                    // of new messages to keep pointing at the same older message. For example, 3
                    // new messages turn index 20 into 23.
                    this.index += disc.Messages.Count - numMessage;
                    numMessage = disc.Messages.Count;

                    // The loop variable hides the index field, so this loop leaves the paging
                    // position alone; it scans the whole list, not just the new part.
                    for (int index = 0; index < disc.Messages.Count; index++)
                    {
                        var mess = disc.Messages[index];
                        if (mess.Read == false) 
                        {
                            boubble = new Boubble();

                            if (mess.Sender.Photo.AttachmentId != 0)
                                boubble.setBoubble(mess.Sender.UserId == RRConfig.SessionToken.User.UserId, mess.Text, await RepoManager.ActivityAttachmentRepository.GetThumbnail(mess.Sender.Photo.AttachmentId), mess.Sender.Username, mess.SendDate.ToString(), mess.Read);
                            else
                                boubble.setBoubble(mess.Sender.UserId == RRConfig.SessionToken.User.UserId, mess.Text, string.Empty, mess.Sender.Username, mess.SendDate.ToString(), mess.Read);

                            if (!msges.Exists(b => b == boubble))
                                msges.Add(boubble);

                            await RepoManager.MessageRepository.SetMessageRead(disc.Messages[index].MessageId);
                        }
                    }
                }
                // Before OnCreate has built the adapter, the collected bubbles are dropped, though
                // their messages are already marked read.
                if (adapter != null)
                    adapter.addTop(msges);
                msges.Clear();
            }
        }

        /// <summary>
        /// First load. Fetches the discussion, records its message count in numMessage, and builds
        /// bubbles for the first messageToBeShown messages, marking each read.
        /// </summary>
        private async Task<bool> getMessages()
        {
            this.disc = await RepoManager.MessageRepository.GetMessageDetails(dscId);
           
            if (disc != null)
            {
                numMessage = disc.Messages.Count;
                // Uses the index field as the counter, so afterwards index equals the smaller of
                // the message count and messageToBeShown; that is where loadMessages resumes.
                for (index = 0; index < disc.Messages.Count && index < messageToBeShown; index++)
                {
                    var mess = disc.Messages[index];
                    boubble = new Boubble();
                    if (mess.Sender.Photo.AttachmentId != 0)
                        boubble.setBoubble(mess.Sender.UserId == RRConfig.SessionToken.User.UserId, mess.Text, await RepoManager.ActivityAttachmentRepository.GetThumbnail(mess.Sender.Photo.AttachmentId), mess.Sender.Username, mess.SendDate.ToString(), mess.Read);
                    else
                        boubble.setBoubble(mess.Sender.UserId == RRConfig.SessionToken.User.UserId, mess.Text, string.Empty, mess.Sender.Username, mess.SendDate.ToString(), mess.Read);

                    
                    msges.Add(boubble);
                    await RepoManager.MessageRepository.SetMessageRead(disc.Messages[index].MessageId);
                }
            }
            return true;
        }

        /// <summary>
        /// Handles the return from MessageNew and from any other child screen. It adds newly posted
        /// messages if asked to refresh, plays the reverse of the child's transition, and closes
        /// this screen too when the child came back from MainMenu.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (resultCode == Result.Ok && data.GetBooleanExtra("RefreshMessageList", false))
            {
                var disc = new Discussion();
                disc = await RepoManager.MessageRepository.GetMessageDetails(dscId);
                if (disc != null && disc.Messages != null)
                {
                    List<Boubble> msges = new List<Boubble>();
                    // The first (current count - numMessage) entries are the messages added since
                    // the last fetch, because the newest sit at the front. Here a thumbnail is
                    // requested for every sender, photo or not.
                    for (int i = 0; i < disc.Messages.Count - numMessage; i++)
                    {
                        var mess = disc.Messages[i];
                        Boubble boubble = new Boubble();
                        boubble.setBoubble(mess.Sender.UserId == RRConfig.SessionToken.User.UserId, mess.Text, await UILockManager.Execute(RepoManager.ActivityAttachmentRepository.GetThumbnail(mess.Sender.Photo.AttachmentId)), mess.Sender.Username, mess.SendDate.ToString(), mess.Read);
                        msges.Add(boubble);
                        await RepoManager.MessageRepository.SetMessageRead(disc.Messages[i].MessageId);
                    }
                    // Keeps the paging position and the known count in step with the refetched
                    // discussion before replacing the disc field.
                    index += disc.Messages.Count - numMessage;
                    numMessage = disc.Messages.Count;
                    this.disc = disc;
                    adapter.addTop(msges);
                    adapter.NotifyDataSetChanged();
                }
            }

            if (data != null)
            {
                if ((((String)data.GetStringExtra("Translation")).ToString()).CompareTo("TopToBottom") == 0)
                    this.OverridePendingTransition(Resource.Animation.BottomToTop, Resource.Animation.TopToBottom);
                else if ((((String)data.GetStringExtra("Translation")).ToString()).CompareTo("LeftToRight") == 0)
                    this.OverridePendingTransition(Resource.Animation.RightToLeft, Resource.Animation.LeftToRight);

                // Passes a return to MainMenu up the chain by closing this screen as well.
                if (data.GetStringExtra("PreviousPage") == "MainMenu")
                    OnBack("MainMenu");
            }
        }

        /// <summary>
        /// Shows a busy dialog while the UILockManager that sent the change is busy and hides it
        /// otherwise; any error message it holds is shown as a long toast.
        /// </summary>
        public override void Activity_OnBusy(object sender, PropertyChangedEventArgs args)
        {
            var stub = default(UILockManager);
            // The lambda only gives GetPropertyName the IsBusy property to name; other property
            // changes are ignored.
            if (args.PropertyName == Common.GetPropertyName(() => stub.IsBusy))
            {
                var uiLockManager = sender as UILockManager;
                if (uiLockManager != null && uiLockManager.IsBusy)
                    PresentationManager.ShowMessageDialog(this, "Busy", "Retrieving ....");
                else
                    PresentationManager.HideMessageDialog();

                if (uiLockManager != null)
                {
                    var result = uiLockManager.ErrorMessage;
                    if (!string.IsNullOrEmpty(result))
                        Toast.MakeText(this, result, ToastLength.Long).Show();
                }
            }
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // OnBack finishes the activity; the key event is still passed on to the base class
            // afterwards.
            if (keyCode.Equals(Keycode.Back))
                OnBack();

            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// Reports every touch event that reaches the activity as handled.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            return true;
        }

        /// <summary>
        /// Gesture callbacks that report each gesture as handled and take no action.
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
        {}

        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            return true;
        }

        public void OnShowPress(MotionEvent e)
        {}

        public bool OnSingleTapUp(MotionEvent e)
        {
            return true;
        }
    }
}
