using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Media;
using Android.Graphics;
using Android.Telephony;
using Android.Graphics.Drawables;
using Android.Net;
using Android.Provider;
using Android.Text;
using Android.Text.Style;
using Briteria.Resources.UserControls;
using Briteria.UserInterface.Resources;
using Briteria.UserInterface.Resources.pages;
using Briteria.Utils;
using Briteria.UIEntities;
using Briteria.UIEntities.Entities;
using Briteria.UserInterface.Resources.Utils;
using Briteria.UserInterface.Resources.Views;
using Briteria.UserInterface.Resources.Receivers;
using Briteria.DataBuffer;
using Briteria.BusinessLogic;
using Briteria.BusinessLogic.Commands;
using rides.protocol;

namespace Briteria.Resources.Pages
{
    /// <summary>
    /// Main menu hub. It opens each section and keeps the connection, alarm, activity and
    /// unread-message indicators up to date.
    /// </summary>
    [Activity(Label = "MainMenu", Icon = "@drawable/BriteriaLogo", Theme = "@style/Theme.NoTitle")]
    class MainMenu : UActivity
    {
   
        /// <summary>
        /// Snapshot of pending transfer names, filled by UpdateLoadingStatus and listed when the
        /// progress bar is tapped.
        /// </summary>
        List<string> LoadingFileList = new List<string>();
        /// <summary>
        /// Allows only one loading-files popup at a time. It goes back to true when an item is
        /// clicked or the popup is dismissed.
        /// </summary>
        bool menuDismissed = true;

        protected override int TopLayoutResourceId()
        {
            return 0;
        }

        public override void OnBack(string previousPage)
        {
        }

        /// <summary>
        /// Indicators are refreshed every time this page comes back to the front, because
        /// notifications and connection state may change while a child page is on top.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            // The broadcast receiver is pointed at this instance so its callbacks update the page
            // that is visible.
            Receivers.BR.updateReceiverContext(this);

            UpdateActivityIcon(NotificationStorage.AnyActivityNotification());

            UpdatePLCAlarmIcon(NotificationStorage.AnyAlarmNotification());

            // The icon is visible only while there is no connection.
            FindViewById<ImageView>(Resource.Id.ImageViewMainMenu_ConnectionStatus).Visibility = Storage.ConnectionPresent ? ViewStates.Gone : ViewStates.Visible;

            UpdateMessageNewCounter();
         }

        public void Logout(string previousPage)
        {
            SetResult(Result.Ok);
            Finish();
        }

        public void UpdateConnectionStatus(bool connected)
        {
            FindViewById<ImageView>(Resource.Id.ImageViewMainMenu_ConnectionStatus).Visibility = connected ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// This sets view visibility directly instead of posting through RunOnUiThread, so it must
        /// be called on the UI thread.
        /// </summary>
        public void UpdateLoadingStatus()
        {
            FindViewById<ProgressBar>(Resource.Id.ImageViewMainMenu_Loading).Visibility = Storage.ServiceLoadingRunning ? ViewStates.Visible : ViewStates.Gone;

            // The list is rebuilt from scratch on every call, so finished transfers drop out. Null
            // lists are skipped. The order is document downloads, then file downloads, then
            // uploads.
            LoadingFileList.Clear();

            if (Storage.DownloadingDocFileList != null)
                LoadingFileList.AddRange(Storage.DownloadingDocFileList);
            if (Storage.DownloadingFileList != null)
                LoadingFileList.AddRange(Storage.DownloadingFileList);
            if (Storage.UploadingFileList != null)
                LoadingFileList.AddRange(Storage.UploadingFileList);
        }

        /// <summary>
        /// Posted through RunOnUiThread so callers on background threads can use it.
        /// </summary>
        public void UpdateActivityIcon(bool activityPresent)
        {
            if (activityPresent)
                RunOnUiThread(() => FindViewById<ImageView>(Resource.Id.ImageViewMainMenu_Activity).SetImageResource(Resource.Drawable.notify_map_symbol_clessidra));
            else
                RunOnUiThread(() => FindViewById<ImageView>(Resource.Id.ImageViewMainMenu_Activity).SetImageResource(Resource.Drawable.notify_map_symbol_ok));
        }
        public void UpdatePLCAlarmIcon(bool alarmPresent)
        {
            if (alarmPresent)
                RunOnUiThread(() => FindViewById<ImageView>(Resource.Id.ImageViewMainMenu_UserAlarm).SetImageResource(Resource.Drawable.notify_map_symbol_error));
            else
                RunOnUiThread(() => FindViewById<ImageView>(Resource.Id.ImageViewMainMenu_UserAlarm).SetImageResource(Resource.Drawable.notify_map_symbol_ok));
        }
        /// <summary>
        /// Sends two queries with one command object: private unread, then public unread. Only
        /// DiscussionType changes between them, so the second request reuses the same token and
        /// Unread flag.
        /// </summary>
        public async void UpdateMessageNewCounter() {
            int? newMail = null;
            int? newTopic = null;
            CmdGetDiscussionsCounter CmdGetCounter = new CmdGetDiscussionsCounter();
            CmdGetCounter.Token = RRConfig.SessionToken;
            CmdGetCounter.DiscussionType = DiscussionType.PRIVATE;
            CmdGetCounter.Unread = true;
            ResBase ret = await NotificationService.webService.StaticUserIWebService.ExecuteTask(CmdGetCounter);

            ResBase result = ret;
            // A null response, a ResException or any other response type leaves the count null,
            // and null counts as zero in the sum below.
            if (result != null && !(result is ResException) && result is ResGetDiscussionsCounter)
                newMail = (result as ResGetDiscussionsCounter).MessageCounter;

            CmdGetCounter.DiscussionType = DiscussionType.PUBLIC;
            result = await NotificationService.webService.StaticUserIWebService.ExecuteTask(CmdGetCounter);
            if (result != null && !(result is ResException) && result is ResGetDiscussionsCounter)
                newTopic = (result as ResGetDiscussionsCounter).MessageCounter;

            // For example, 2 private and 5 public shows "7". If both queries fail, the icon shows
            // the no-message state with empty text.
            int counter = (newMail.HasValue ? newMail.Value : 0 ) + (newTopic.HasValue ? newTopic.Value: 0 );
            if (counter != 0)
            {
                RunOnUiThread(() => FindViewById<ImageView>(Resource.Id.ImageViewMainMenu_ImageViewMessageIcon).SetImageResource(Resource.Drawable.notify_map_symbol__1_));
                RunOnUiThread(() => FindViewById<TextView>(Resource.Id.TextViewMainMenu_MessageCounter).SetText(counter + "", TextView.BufferType.Normal));
                RunOnUiThread(() => FindViewById<TextView>(Resource.Id.TextViewMainMenu_MessageCounter).SetTextColor(Color.Red));
            }
            else
            {
                RunOnUiThread(() => FindViewById<ImageView>(Resource.Id.ImageViewMainMenu_ImageViewMessageIcon).SetImageResource(Resource.Drawable.notify_map_symbol__1_ok));
                RunOnUiThread(() => FindViewById<TextView>(Resource.Id.TextViewMainMenu_MessageCounter).SetText("", TextView.BufferType.Normal));
            }
        }
        protected override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)Application).CurrentActivity = this;

            // CurrentActivity is set above, before base setup, so the application already refers
            // to this page while the rest of OnCreate runs.
            base.OnCreate(bundle);

            Receivers.BR.Init(this);

            RRConstants.OnLineMode = true;

            // The layout must be set before Init and any FindViewById call below.
            SetContentView(Resource.Layout.MainMenu);

            Init(null);

            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            // BrandIcon holds a URI string. If it is null or empty, the launcher icon is used.
            if (!string.IsNullOrEmpty(RRConstants.BrandIcon))
            {
                string uri = RRConstants.BrandIcon;
                FindViewById<ImageView>(Resource.Id.topLeft).SetImageURI(Android.Net.Uri.Parse(uri));
            }
            else
                FindViewById<ImageView>(Resource.Id.topLeft).SetImageResource(Resource.Drawable.ic_launcher);

            // UserImage holds encoded image bytes, and the whole array is decoded.
            if (RRConstants.UserImage != null)
                FindViewById<ImageView>(Resource.Id.ImageViewMainMenu_ImageUser).SetImageBitmap(BitmapFactory.DecodeByteArray(RRConstants.UserImage, 0, RRConstants.UserImage.Length));
            else
                FindViewById<ImageView>(Resource.Id.ImageViewMainMenu_ImageUser).SetImageResource(Resource.Drawable.briteria_user);

            // A tap opens the logout menu. A long press opens the info popup.
            FindViewById<ImageView>(Resource.Id.ImageViewMainMenu_ImageUser).Click += mainMenu;
            FindViewById<ImageView>(Resource.Id.ImageViewMainMenu_ImageUser).LongClick += ImageViewMainMenu_ImageUser_LongClick;
            FindViewById<ProgressBar>(Resource.Id.ImageViewMainMenu_Loading).Click += ImageViewMainMenu_Loading_Click;
            FindViewById<RelativeLayout>(Resource.Id.RelativeLayoutMainMenu_RelativeLayoutActivity).Click += openActivity;
            FindViewById<RelativeLayout>(Resource.Id.RelativeLayoutMainMenu_RelativeLayoutStatus).Click += openStatus;
            FindViewById<RelativeLayout>(Resource.Id.RelativeLayoutMainMenu_RelativeLayoutPartsGallery).Click += openPartsGallery;
            FindViewById<RelativeLayout>(Resource.Id.RelativeLayoutMainMenu_RelativeLayoutDocuments).Click += openDocuments;
            FindViewById<RelativeLayout>(Resource.Id.RelativeLayoutMainMenu_RelativeLayoutMessages).Click += openMessages;
            FindViewById<RelativeLayout>(Resource.Id.RelativeLayoutMainMenu_ImageViewBrowser).Click += openBrowser;
            // The empty handler makes the alarm area clickable, so taps there are consumed and do
            // nothing.
            FindViewById<LinearLayout>(Resource.Id.LinearLayoutMainMenu_LinearLayoutAlarm).Click += delegate { };

            // Each time this page is created, the sync service is started with the "DownloadDoc"
            // action in the BackGroundActionType extra.
            Intent newService = new Intent(this, typeof(Briteria.UserInterface.Resources.Services.DBSyncService));
            newService.PutExtra("BackGroundActionType", "DownloadDoc");
            StartService(newService);
        }

        /// <summary>
        /// Every key is consumed without base handling, so Back never closes the main menu. Logout
        /// from the user menu is the way out.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            return true;
        }

        /// <summary>
        /// Child pages return a "Translation" extra that picks the animation for closing them.
        /// Without data, the default transition stays.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (data != null)
                if (data.GetStringExtra("Translation").CompareTo("TopToBottom") == 0)
                    OverridePendingTransition(Resource.Animation.open_popup_from_bottom_entry, Resource.Animation.open_popup_from_top_exit);
                else
                    if (data.GetStringExtra("Translation").CompareTo("LeftToRight") == 0)
                        OverridePendingTransition(Resource.Animation.open_popup_from_left_entry, Resource.Animation.open_popup_from_right_exit);
        }

        public override void Activity_OnBusy(object sender, PropertyChangedEventArgs args)
        {
            UILockManager stub = null;

            // The property name comes from an expression, so it follows renames of IsBusy. The
            // null stub only supplies that expression.
            if (args.PropertyName == Common.GetPropertyName(() => stub.IsBusy))
            {
                UILockManager lockManager = sender as UILockManager;

                // The busy dialog stays up while the lock manager is busy. Any error message is
                // shown as a toast whether or not it is busy.
                if ((lockManager != null) && lockManager.IsBusy)
                    PresentationManager.ShowMessageDialog(this, "Busy", "Retrieving ....", false, null);
                else
                    PresentationManager.HideMessageDialog();

                if (lockManager != null)
                {
                    string ErrMessage = lockManager.ErrorMessage;
                    if (!String.IsNullOrEmpty(ErrMessage))
                    {
                        Toast.MakeText(this, ErrMessage, ToastLength.Long).Show();
                    }
                }
            }
        }

        private void mainMenu(object s, EventArgs arg)
        {
            PopupMenu MenuMain = new PopupMenu(this, FindViewById<ImageView>(Resource.Id.ImageViewMainMenu_ImageUser));
            MenuMain.MenuInflater.Inflate(Resource.Menu.mainMenu, MenuMain.Menu);
            MenuMain.MenuItemClick += delegate(object s1, PopupMenu.MenuItemClickEventArgs arg1)
            {
                // The item is matched by its title text, so renaming the "LOGOUT" menu title
                // disables logout.
                if (arg1.Item.TitleFormatted.ToString().CompareTo("LOGOUT") == 0)
                {
                    Logout("MainMenu");
                }
            };
            MenuMain.Show();

        }

        private async void ImageViewMainMenu_ImageUser_LongClick(object s, View.LongClickEventArgs arg)
        {
             PopupMenu _operaInfosMenu = new PopupMenu(this, FindViewById<ProgressBar>(Resource.Id.ImageViewMainMenu_Loading));
             _operaInfosMenu.Menu.Add("User: " + RRConfig.UserName);
             _operaInfosMenu.Menu.Add("rel 4.5.4/11");
             _operaInfosMenu.Menu.Add(RRConfig.GCMRegistrationDone ? "GCM Active" : "GCM Inactive");
             _operaInfosMenu.Menu.Add(RRConfig.UsedWebServiceUrl);


             // The address lookup is awaited before Show, so the popup appears only after the
             // lookup completes.
             var resultAddress = await GPSLocationManager.getAddress();
             _operaInfosMenu.Menu.Add(resultAddress);

             _operaInfosMenu.MenuInflater.Inflate(Resource.Menu.operaInfo, _operaInfosMenu.Menu);
             _operaInfosMenu.Show();
          
             _operaInfosMenu.MenuItemClick += delegate(object s1, PopupMenu.MenuItemClickEventArgs arg1)
             {
                 if (arg1.Item.TitleFormatted.ToString().Contains("http://"))
                 {

                     Intent intent = new Intent(this, typeof(Config));
                     intent.PutExtra("MyData", "IsFromMainPage");


                     StartActivityForResult(intent, 0);

                 }
             };
         
        }

        private void ImageViewMainMenu_Loading_Click(object s, EventArgs arg)
        {
            if (menuDismissed)
            {
                menuDismissed = false;
                PopupMenu _loadingFilesInfo = new PopupMenu(this, FindViewById<ProgressBar>(Resource.Id.ImageViewMainMenu_Loading));
                foreach (string fileName in LoadingFileList)
                    _loadingFilesInfo.Menu.Add(fileName);
                if (Storage.NowInDownloading != null)
                    _loadingFilesInfo.Menu.AddSubMenu(Storage.NowInDownloading);
                _loadingFilesInfo.MenuInflater.Inflate(Resource.Menu.operaInfo, _loadingFilesInfo.Menu);
                _loadingFilesInfo.MenuItemClick += delegate(object s1, PopupMenu.MenuItemClickEventArgs arg1) { menuDismissed = true; };
                _loadingFilesInfo.DismissEvent += delegate(object s1, PopupMenu.DismissEventArgs arg1) { menuDismissed = true; };
                _loadingFilesInfo.Show();
            }
        }

        /// <summary>
        /// Each section gets a one-element breadcrumb under the key "&lt;TargetClassName&gt;Path",
        /// which is the key the target reads.
        /// </summary>
        private void openActivity(object s, EventArgs arg)
        {
            Intent intent = new Intent(this, typeof(MenuActivity));
            List<string> menuActivityPath = new List<string>();
            menuActivityPath.Add("Activities");
            intent.PutStringArrayListExtra(typeof(MenuActivity).Name + "Path", menuActivityPath);
            StartActivityForResult(intent, 0);
            OverridePendingTransition(Resource.Animation.open_popup_from_right_entry, Resource.Animation.open_popup_from_left_exit);
        }

        private void openStatus(object s, EventArgs arg)
        {
            Intent intent = new Intent(this, typeof(MenuStatus));
            List<string> menuStatusPath = new List<string>();
            menuStatusPath.Add("Status");
            intent.PutStringArrayListExtra(typeof(MenuStatus).Name + "Path", menuStatusPath);
            StartActivityForResult(intent, 0);
            OverridePendingTransition(Resource.Animation.open_popup_from_right_entry, Resource.Animation.open_popup_from_left_exit);
        }

        private void openPartsGallery(object s, EventArgs arg)
        {
            // The gallery does not open until spare parts are loaded. An empty list is treated the
            // same as not loaded.
            if ((Storage.sparePartList == null) || (Storage.sparePartList.Count == 0))
            {
                Toast.MakeText(this, "SpareParts Loading... Please wait", ToastLength.Long).Show();
                return;
            }

            // The ride folder is created if missing, because the gallery is started positioned
            // inside it.
            if (!Directory.Exists(Path.Combine(RRConstants.DocumentsRootFolderPath, RRConstants.RideFolderName)))
            {
                Directory.CreateDirectory(Path.Combine(RRConstants.DocumentsRootFolderPath, RRConstants.RideFolderName));
            }
            Intent intent = new Intent(this, typeof(NavigationInSpareParts));
            List<string> _NavigationInSparePartsPath = new List<string>();
            _NavigationInSparePartsPath.Add("Parts Gallery");
            intent.PutStringArrayListExtra(typeof(NavigationInSpareParts).Name + "Path", _NavigationInSparePartsPath);
            intent.PutExtra(typeof(NavigationInSpareParts).Name + "_Position", Path.Combine(RRConstants.DocumentsRootFolderPath, RRConstants.RideFolderName));
            intent.PutExtra(typeof(NavigationInSpareParts).Name + "_Item", RRConstants.RideFolderName);
            StartActivityForResult(intent, 0);
            OverridePendingTransition(Resource.Animation.open_popup_from_right_entry, Resource.Animation.open_popup_from_left_exit);

        }

        private void openDocuments(object s, EventArgs arg)
        {
            Intent intent = new Intent(this, typeof(NavigationInFolder));
            List<string> _navigationInFolderPath = new List<string>();
            _navigationInFolderPath.Add("Documents");
            intent.PutStringArrayListExtra(typeof(NavigationInFolder).Name + "Path", _navigationInFolderPath);
            intent.PutExtra(typeof(NavigationInFolder).Name + "_Position" ,RRConstants.DocumentsRootFolderPath);
            // The label is the last segment of the root path, so "/x/Docs" gives "Docs". A
            // trailing separator would give an empty label.
            intent.PutExtra(typeof(NavigationInFolder).Name + "_Label", RRConstants.DocumentsRootFolderPath.Split(Path.DirectorySeparatorChar).LastOrDefault());
            
            StartActivityForResult(intent, 0);
            OverridePendingTransition(Resource.Animation.open_popup_from_right_entry, Resource.Animation.open_popup_from_left_exit);
        }

        private void openMessages(object s, EventArgs arg)
        {
            Intent intent = new Intent(this, typeof(MessagesInOut));
            List<string> _messagesInOutPath = new List<string>();
            _messagesInOutPath.Add("Messages");
            // The same breadcrumb is stored under two keys, "MenuMessagesPath" and the class-based
            // one.
            intent.PutStringArrayListExtra("MenuMessagesPath", _messagesInOutPath);
            intent.PutStringArrayListExtra(typeof(MessagesInOut).Name + "Path", _messagesInOutPath);
            StartActivityForResult(intent, 0);
            OverridePendingTransition(Resource.Animation.open_popup_from_right_entry, Resource.Animation.open_popup_from_left_exit);
        }

        private void openBrowser(object s, EventArgs arg)
        {
            Intent intent = new Intent(this, typeof(Browser));
            List<string> _navigationInFolderPath = new List<string>();
            _navigationInFolderPath.Add("Browser");
            intent.PutStringArrayListExtra(typeof(Browser).Name + "Path", _navigationInFolderPath);
            intent.PutExtra(typeof(Browser).Name + "URL", "http://www.google.com");
            StartActivityForResult(intent, 0);
            OverridePendingTransition(Resource.Animation.open_popup_from_top_entry, Resource.Animation.open_popup_from_bottom_exit);
        }

        [Serializable]
        private class tempObj
        {
            public List<DataFileCache> tempList { get; set; }
        }
    }
}
