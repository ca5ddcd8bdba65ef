/*
 * Shows one discussion's messages as a list of chat bubbles, pages older ones in ten at a time,
 * and opens a compose screen for replies. OnCreate reads the discussion id and display data from
 * the intent, runs getMessages to fetch the discussion and build the first page into the shared
 * msges buffer, then hands that buffer to the list adapter. The fields index, numMessage and
 * messageToBeShown track paging: loadMessages appends the next older page, while UpdateMessage and
 * OnActivityResult prepend messages that arrived since the last fetch and shift index by the same
 * amount. Every message turned into a bubble is also marked read through the message repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Utils;
using Briteria.Common;
using Android.Widget;
using Android.Content;
using Android.Views;
using Android.Net;
using Briteria.BusinessLogic;
using rides.protocol;
using Message = rides.protocol.Message;

namespace Briteria.UserInterface.Pages
{
    [Activity(Label = "MessageView",
        Icon = "@drawable/BriteriaLogo_ind",
        Theme = "@style/Theme.NoTitle")] 
    internal class MessageView : UActivity
    {
        /// <summary>
        /// Supplies the top-bar layout; the page body comes from the MessageView layout set in
        /// OnCreate.
        /// </summary>
        protected override int TopLayoutResourceId()
        {
            return Resource.Layout.ActivityTopBar;
        }

        /// <summary>
        /// List adapter, created only once the discussion has loaded, so it stays null if the fetch
        /// returns nothing; UpdateMessage checks for that.
        /// </summary>
        UGen_BoubbleMessage adapter;
        ListView bubbleListView;
        EditText ipsum;
        EditText editText1;
        /// <summary>
        /// Number of messages shown so far: 10 after the first page, then grown by each "load
        /// older" page.
        /// </summary>
        Int32 messageToBeShown;
        /// <summary>
        /// Position in disc.Messages of the next older message to page in. UpdateMessage and
        /// OnActivityResult shift it when new messages arrive so paging resumes at the same
        /// message.
        /// </summary>
        Int32 index;
        /// <summary>
        /// Message count at the last fetch; a later count minus this gives how many messages
        /// arrived since.
        /// </summary>
        Int32 numMessage;
        /// <summary>
        /// Discussion id taken from the "MessageId" extra; 0 when the extra is missing.
        /// </summary>
        public Int32 dscId; 
        /// <summary>
        /// Scratch bubble reassigned by every loader for each message it converts.
        /// </summary>
        Boubble boubble;
        /// <summary>
        /// Staging buffer: loaders fill it, the result is passed to the adapter, then it is cleared
        /// for the next batch.
        /// </summary>
        List <Boubble> msges;
        /// <summary>
        /// Discussion last fetched from the repository; null until getMessages returns one.
        /// </summary>
        Discussion disc;

        /// <summary>
        /// Closes the page and tells the caller it came from MessageView with a left-to-right
        /// transition. The previousPage argument is not read.
        /// </summary>
        public override void OnBack(string previousPage = null)
        {
            Intent _outIntent = new Intent();
            _outIntent.PutExtra("PreviousPage", "MessageView");
            _outIntent.PutExtra("Transition", (int)RRConstants.Transition.LeftToRight);
            SetResult(Android.App.Result.Ok, _outIntent);
            this.Finish();
        }

        protected override void OnResume()
        {
            base.OnResume();
            
            // Points the broadcast receiver at this instance so incoming updates reach the visible
            // page.
            AppServices.Broadcast.UpdateReceiverContext(this);
            RefreshNetworkStatus();
        }
                
        /// <summary>
        /// Builds the page: loads the first page of messages, fills the header, then wires the
        /// "load older" and "add comment" handlers. The handlers use the disc field, so they are
        /// attached only when it is non-null.
        /// </summary>
        protected async override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)Application).CurrentActivity = this;
               
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.MessageView);
            
            // Breadcrumb path passed in by the caller, handed to Init.
            var messCodePath = Intent.GetStringArrayListExtra("MessageViewPath").ToList<string>();
            Init(messCodePath);            
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            //in order to avoid the orientation change to landscape                       
            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            var MessageIdListForSwipe = Intent.GetIntegerArrayListExtra("MessageIdListForSwipe").ToList<Java.Lang.Integer>();
            var MessageType = Intent.GetStringExtra("MessageType");
            dscId = Intent.GetIntExtra("MessageId", 0); ;
            string CreatorPhotoAttachPath = Intent.GetStringExtra("CreatorPhotoAttachPath");
            string CreatorName = Intent.GetStringExtra("CreatorName");
            bubbleListView = FindViewById<ListView>(Resource.Id.bubbleListView);
            var linearLayout = FindViewById<LinearLayout>(Resource.Id.loadOthers);
            linearLayout.Visibility = ViewStates.Gone;
            // Page size for the first fetch; getMessages stops at this many messages.
            messageToBeShown = 10;
            boubble = new Boubble ();
            msges = new List<Boubble>();

            // Awaited before any view that uses disc, because getMessages is what assigns disc.
            await UILockManager.Execute(getMessages());

            if(!string.IsNullOrEmpty(CreatorPhotoAttachPath))
            {
                FindViewById<ImageView>(Resource.Id.discussion_photo).SetImageURI(Android.Net.Uri.Parse(CreatorPhotoAttachPath));
            }
            else
            {
                FindViewById<ImageView>(Resource.Id.discussion_photo).SetImageResource (Resource.Drawable.placeholder_img);
            }

            string discDescr = string.Empty;
            // Forum messages get a prefix: the ride description with no separator, or otherwise
            // the category description followed by ": ". For a category "Sport" and subject
            // "Match", the header reads "Sport: Match".
            if (disc != null && MessageType.Equals(AppResources.MessagesInOut_button_forum)){
				discDescr = disc.Ride != null ? disc.Ride.Description : disc.Category.Description + ": ";
            }

            if (disc != null)
            {
                FindViewById<TextView>(Resource.Id.discussDesc).SetText(discDescr + disc.DiscussionObject, TextView.BufferType.Normal);
                // msges still holds the first page here; it is cleared right after so the click
                // handler can reuse it for the next page.
                adapter = new UGen_BoubbleMessage(this, msges, disc.Messages.Count);
                bubbleListView.Adapter = adapter;
                msges.Clear();

                TextView OldMessInfo = new TextView(this);                
                // The "load older" row stays hidden unless there are more than the 10 messages
                // already shown.
                if (disc.Messages.Count > 10)
                {
                    // With 23 messages and 10 shown this gives 13. Values below zero are clamped
                    // to 0.
                    int thisNumberCanBeNegative = (disc.Messages.Count - messageToBeShown);
                    int remainMess = thisNumberCanBeNegative < 0 ? 0 : thisNumberCanBeNegative;
                     
                    linearLayout.Visibility = ViewStates.Visible;                    
                    OldMessInfo.SetText(string.Format(AppResources.Msg_MessagesView_load_older_message, remainMess), TextView.BufferType.Normal);
                    linearLayout.AddView(OldMessInfo);
                    OldMessInfo.Gravity = GravityFlags.Center;

                    (linearLayout as LinearLayout).SetGravity(GravityFlags.Center);
                }

                linearLayout.Clickable = true;
                // Loads the next older page and updates the remaining count. With 23 messages: the
                // first click loads 10 to 19 (remaining 3), the second loads 20 to 22 (remaining
                // 0), which hides and disables the row.
                linearLayout.Click += async delegate (object s, EventArgs arg)
                {
                    await UILockManager.Execute(loadMessages());
                    // Must run before msges is cleared below, since the page size is read from the
                    // buffer.
                    messageToBeShown += msges.Count;
                                
                    int thisNumberCanBeNegative = (disc.Messages.Count - messageToBeShown);
                    int remainMess = thisNumberCanBeNegative < 0 ? 0 : thisNumberCanBeNegative;

                    if (remainMess == 0)
                    {
                        linearLayout.Clickable = false;
                        OldMessInfo.Text = string.Empty;
                        linearLayout.Visibility = ViewStates.Gone;
                    }
                    
                    OldMessInfo.SetText(string.Format(AppResources.Msg_MessagesView_load_older_message, remainMess), TextView.BufferType.Normal);
                    adapter.add(msges);
                    msges.Clear();
                    adapter.NotifyDataSetChanged();
                };

                LinearLayout addNewBubble = FindViewById<LinearLayout>(Resource.Id.addComment);
                addNewBubble.Clickable = true;
                // Opens the compose screen, addressed to everyone who has received a message in
                // this discussion except the current user.
                addNewBubble.Click += (object s, EventArgs args) =>
                {
                    Int32 myUserId = AppSettings.CurrentUser.UserId;
                    var recStrArray = new List<string>();                    

                    // search for recipients
                    foreach (Message message in disc.Messages)
                    {
                        foreach (User rec in message.Receivers)
                        {
                            // Skips usernames already collected and the current user, so each
                            // recipient appears once.
                            if (!recStrArray.Exists(recip => recip.Equals(rec.Username)) && rec.UserId != myUserId)
                            {
                                recStrArray.Add(rec.Username);
                            }
                        }
                    }

                    Intent intentMessageDetail = new Intent(this, typeof(MessageNew));
                    var messCodePath = new List<string>();
                    messCodePath.Add(AppResources.MainMenu_Messages);
                    intentMessageDetail.PutStringArrayListExtra("MessageNewPath", messCodePath);
                    intentMessageDetail.PutExtra("PreviousPage", "MessageView"); 
                    intentMessageDetail.PutStringArrayListExtra("Recipients", recStrArray);
                    intentMessageDetail.PutExtra("DiscussionId", disc.DiscussionId);
                    intentMessageDetail.PutExtra("CreatorName", CreatorName);
                    intentMessageDetail.PutExtra("IsDiscussion", MessageType.Equals(AppResources.MessagesInOut_button_discussions));
                    // Request code 0; the reply comes back through OnActivityResult, which may
                    // refresh the list.
                    StartActivityForResult(intentMessageDetail, 0);
                    OverridePendingTransition(Resource.Transition.slide_in_right, Resource.Transition.slide_out_left);
                };

                FindViewById<ImageView>(Resource.Id.forwardNewMessageImage).SetImageResource(Resource.Drawable.ic_comment_list);
                FindViewById<TextView>(Resource.Id.forwardNewMessageText).Text = AppResources.MessagesInOut_add_new_comment;                
                FindViewById<ImageView>(Resource.Id.backOldMessageImage).Visibility = ViewStates.Gone;

            }
        }

        /// <summary>
        /// Appends up to 10 messages starting at index to msges and marks each read, then advances
        /// index by the number loaded. It stops early at the end of the list, so near the end it
        /// returns fewer than 10 and the caller reads the real count from msges. The bool result is
        /// always true.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> loadMessages()
        {
            Int32 myUserId = AppSettings.CurrentUser.UserId;
            int count = 0;
            while (count + index < disc.Messages.Count && count < 10)
            {
                Message mess = disc.Messages[count + index];
                boubble = new Boubble();
                // Only a nonzero attachment id triggers a thumbnail fetch; otherwise the bubble
                // gets an empty photo string.
                if (mess.Sender.Photo.AttachmentId != 0)
                {
                    string photoThumb = await RepoManager.ActivityAttachmentRepository.GetThumbnail(mess.Sender.Photo.AttachmentId);
                    boubble.setBoubble(mess.Sender.UserId == myUserId, mess.Text, photoThumb, mess.Sender.Username, mess.SendDate.ToLocalTime().ToString(), mess.Read);
                }
                else
                {
                    boubble.setBoubble(mess.Sender.UserId == myUserId, mess.Text, string.Empty, mess.Sender.Username, mess.SendDate.ToLocalTime().ToString(), mess.Read);
                }

                msges.Add(boubble);
                await RepoManager.MessageRepository.SetMessageRead(disc.Messages[count + index].MessageId);
                count++;
            }

            index += count;
            return true;
        }

        /// <summary>
        /// Runs only when dscId is among the given ids. It refetches the discussion, turns every
        /// still-unread message into a bubble, marks it read and prepends the batch to the adapter.
        /// </summary>
        public async void UpdateMessage(List<Java.Lang.Integer> _discussIds)
        {
            if (_discussIds.Exists(d => Convert.ToInt32(d) == dscId))
            {
                disc = await RepoManager.MessageRepository.GetMessageDetails(dscId, false);
                if (disc != null)
                {
                    // Computed before the loop below reuses index as its counter. Example: index
                    // 20, numMessage 23, new count 25 gives 22, so older paging resumes past the
                    // two new arrivals.
                    Int32 loadedIndex = index + disc.Messages.Count - numMessage;
                    numMessage = disc.Messages.Count;
                    Int32 myUserId = AppSettings.CurrentUser.UserId;

                    index = 0;
                    while (index < disc.Messages.Count)
                    {
                        Message mess = disc.Messages[index];
                        if (mess.Read == false)
                        {
                            boubble = new Boubble();
                            if (mess.Sender.Photo.AttachmentId != 0)
                            {
                                string photoThumb = await RepoManager.ActivityAttachmentRepository.GetThumbnail(mess.Sender.Photo.AttachmentId);
                                boubble.setBoubble(mess.Sender.UserId == myUserId, mess.Text, photoThumb, mess.Sender.Username, mess.SendDate.ToLocalTime().ToString(), mess.Read);
                            }
                            else
                            {
                                boubble.setBoubble(mess.Sender.UserId == myUserId, mess.Text, string.Empty, mess.Sender.Username, mess.SendDate.ToLocalTime().ToString(), mess.Read);
                            }

                            if (!msges.Exists(b => b == boubble))
                            {
                                msges.Add(boubble);
                            }
                            await RepoManager.MessageRepository.SetMessageRead(disc.Messages[index].MessageId);
                        }

                        index++;
                    }
                    // Restores the paging position that the loop overwrote.
                    index = loadedIndex;
                }
                if (adapter != null)
                {
                    adapter.addTop(msges);
                }
                msges.Clear();
            }

        }

        /// <summary>
        /// Fetches the discussion into disc and builds bubbles for up to messageToBeShown messages
        /// from the start of the list, marking each read. It leaves index at the number loaded and
        /// records the total in numMessage for later change detection. When the fetch returns null,
        /// disc stays null and nothing is added.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> getMessages()
        {
            disc = await RepoManager.MessageRepository.GetMessageDetails(dscId, false);

            if (disc != null)
            {
                Int32 myUserId = AppSettings.CurrentUser.UserId;
                numMessage = disc.Messages.Count;
                index = 0;
                // Both limits apply: a discussion with 4 messages yields 4 bubbles, one with 23
                // yields 10.
                while ((index < disc.Messages.Count) && (index < messageToBeShown))
                {
                    Message mess = disc.Messages[index];
                    boubble = new Boubble();
                    if (mess.Sender.Photo.AttachmentId != 0)
                    {
                        string photoThumb = await RepoManager.ActivityAttachmentRepository.GetThumbnail(mess.Sender.Photo.AttachmentId);
                        boubble.setBoubble(mess.Sender.UserId == myUserId, mess.Text, photoThumb, mess.Sender.Username, mess.SendDate.ToLocalTime().ToString(), mess.Read);
                    }
                    else
                    {
                        boubble.setBoubble(mess.Sender.UserId == myUserId, mess.Text, string.Empty, mess.Sender.Username, mess.SendDate.ToLocalTime().ToString(), mess.Read);
                    }

                    msges.Add(boubble);
                    await RepoManager.MessageRepository.SetMessageRead(disc.Messages[index].MessageId);
                    index++;
                }
            }
            return true;
        }

        /// <summary>
        /// After the compose screen returns with RefreshMessageList set, refetches the discussion
        /// and prepends only the messages that are new since the last fetch. Any returned intent
        /// also drives the page transition.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (resultCode == Android.App.Result.Ok && data != null)
            {
                if (data.GetBooleanExtra("RefreshMessageList", false))
                {
                    // These locals, and msges and boubble below, shadow the fields of the same
                    // name, so this batch stays apart from the shared buffer until it is stored
                    // back at the end.
                    rides.protocol.Discussion disc = new Discussion();
                    disc = await RepoManager.MessageRepository.GetMessageDetails(dscId, false);
                    if (disc != null){
                        if (disc.Messages != null)
                        {
                            Int32 myUserId = AppSettings.CurrentUser.UserId;
                            var msges = new List<Boubble>();

                            // The first Count minus numMessage entries are treated as the new
                            // ones. Going from 23 to 25 messages converts entries 0 and 1.
                            for (int i = 0; i < (disc.Messages.Count - numMessage); ++i)
                            {
                                Message mess = disc.Messages[i];
                                Boubble boubble = new Boubble();
                                boubble.setBoubble(mess.Sender.UserId == myUserId, mess.Text, await UILockManager.Execute(RepoManager.ActivityAttachmentRepository.GetThumbnail(mess.Sender.Photo.AttachmentId)), mess.Sender.Username, mess.SendDate.ToLocalTime().ToString(), mess.Read);
                                msges.Add(boubble);
                                await RepoManager.MessageRepository.SetMessageRead(disc.Messages[i].MessageId);
                            }
                            // Shifts the paging position by the same number of arrivals so "load
                            // older" does not repeat a message.
                            index += disc.Messages.Count - numMessage;
                            numMessage = disc.Messages.Count;
                            this.disc = disc;
                            adapter.addTop(msges);
                            adapter.NotifyDataSetChanged();
                        }
                    }
                }
            }

            if (data != null)
            {
                GuiHelper.ExecuteTransition(this, data);
                // When the child screen reports MainMenu, this page closes as well.
                if (data.GetStringExtra("PreviousPage") == "MainMenu")
                {
                    OnBack("MainMenu");
                }
            }
        }

        // ***********************************
        // Activity - OnBusy
        // ***********************************
        public override void Activity_OnBusy(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Reacts only to changes of IsBusy; other property changes are ignored.
            if (args.PropertyName == DataBuffer.Common.GetPropertyName(() => UILockManager.IsBusy))
            {
                UILockManager manager = sender as UILockManager;
                // Shows the wait dialog while busy. It is hidden when the manager is idle or the
                // sender is not a UILockManager.
                if ((manager != null) && (manager.IsBusy))
                {
                    PresentationManager.ShowWaitDialog(this, AppResources.Msg_Generic_busy, AppResources.Msg_Generic_retrieving);
                }
                else
                {
                    PresentationManager.HideWaitDialog();
                }
                if (manager != null)
                {
                    // A non-empty ErrorMessage is shown as a toast on every IsBusy change, whether
                    // the manager became busy or idle.
                    string message = manager.ErrorMessage;
                    if (!string.IsNullOrEmpty(message))
                    {
                        Toast.MakeText(this, message, ToastLength.Long).Show();
                    }
                }
            }
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                // Back finishes the page through OnBack, and the key still goes on to the base
                // handler.
                OnBack();
            }
            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// Returning true marks every touch that reaches the activity as consumed.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            return true;
        }

        /// <summary>
        /// The gesture callbacks below do nothing; the bool ones report the event as handled.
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
