using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Net;
using Android.Telephony;

using Java.IO;

using Briteria.NotificationService;
using Briteria.NotificationService.webService;
using Briteria.Utils;
using Briteria.DataBuffer;

using Logger;

namespace Briteria.UserInterface.Resources.Receivers
{
	/// <summary>
	/// Owns one NotificationReceiver shared by all screens. Its activities list works as a
	/// navigation stack keyed by activity title, with the current screen last.
	/// </summary>
	public class BroadcastReceivers
	{
		private NotificationReceiver messageReceiver;
		private Android.Content.Context _ctxMain;

		/// <summary>
		/// ctx must be an Activity, because its Title becomes the key of the first stack entry. The
		/// same receiver instance is registered twice, once for the two app actions and once for
		/// connectivity changes, so one OnReceive handles all three.
		/// </summary>
		public void Init(Android.Content.Context ctx)
        {
            _ctxMain = ctx;

            messageReceiver = new NotificationReceiver();
            string ctxRef = ((Android.App.Activity)ctx).Title;
            messageReceiver.activities.Add(new ActivityContext(ctx, ctxRef));
            IntentFilter intentFilter = new IntentFilter();
            intentFilter.AddAction("Briteria.Opera.Notification");
            intentFilter.AddAction("Briteria.Opera.Update");
            _ctxMain.RegisterReceiver(messageReceiver, intentFilter);

            intentFilter = new IntentFilter("android.net.conn.CONNECTIVITY_CHANGE");
            _ctxMain.RegisterReceiver(messageReceiver, intentFilter);

        }
		
		public void updateReceiverContext( Android.Content.Context ctx)
        {
            string ctxRef = ((Android.App.Activity)ctx).Title;
            // Returning to a screen already in the stack drops every entry above it, and a new
            // title is pushed. Example: with [MainMenu, A, B], A again gives [MainMenu, A].
            if (messageReceiver.activities.Exists(s => s.Equals(ctxRef)))
            {
                int pos = messageReceiver.activities.FindIndex(s => s.Equals(ctxRef));
                if (pos != (messageReceiver.activities.Count - 1))
                    messageReceiver.activities.RemoveRange(pos + 1, messageReceiver.activities.Count - pos - 1);
            }
            else
            {
                messageReceiver.activities.Add(new ActivityContext(ctx, ctxRef));
            }

        }

        /// <summary>
        /// Registered through the manifest for registration results. Only senders holding the named
        /// permission can deliver them.
        /// </summary>
        [BroadcastReceiver(Enabled = true, Exported = true, Permission = "com.google.android.c2dm.permission.SEND"), IntentFilter(new String[] { "com.google.android.c2dm.intent.REGISTRATION" },
                    Categories = new String[] { "briteria.opera.amusement.trial" })]
        class NotificationReceiver : BroadcastReceiver
        {
            public List<ActivityContext> activities = new List<ActivityContext>();

            private Context _ctx;

            // Each action is tested separately against the same intent, so at most one branch does
            // work per broadcast.
            public override async void OnReceive(Context context, Intent intent)
            {
                ActivityContext activity;

                if (intent.Action.Equals("android.net.conn.CONNECTIVITY_CHANGE"))
                {

                    NetworkInfo info = (NetworkInfo)intent.GetParcelableExtra("networkInfo");
                    Boolean isPresent = false;
                    if (info.IsConnected)
                    { //some time the state transactionBegin send the nebworkIno but is not connected immediatly

                        // The loop has no retry limit. It waits 500 ms before each try and exits
                        // only when the live check returns true.
                        while (!isPresent)
                        {
                            await System.Threading.Tasks.Task.Delay(500);
                            isPresent = await StaticUserIWebService2.CheckActualConnectionTask();
                        }
                    }
                    else
                    {
                        isPresent = await StaticUserIWebService2.CheckActualConnectionTask();
                    }
                    Storage.ConnectionPresent = isPresent;
                    ActivityContext ref_act = this.activities.Find(s => s.Equals("Execute Activity"));
                    if (ref_act != null)
                    {
                        ((Briteria.Resources.Pages.ActivityExecute)ref_act._ctx).IsConnected(Storage.ConnectionPresent);
                    }
                    ref_act = this.activities.Find(s => s.Equals("MainMenu"));
                    if (ref_act != null)
                    {
                        ((Briteria.Resources.Pages.MainMenu)ref_act._ctx).UpdateConnectionStatus(Storage.ConnectionPresent);
                    }
                    // The last entry is the screen on top, and its context must derive from
                    // UActivity. Init adds one entry and trimming keeps the matched one, so the
                    // list is never empty once Init has run.
                    activity = this.activities[(int)(this.activities.Count - 1)];
                    if (activity != null)
                    {
                        ((Briteria.Resources.UserControls.UActivity)activity._ctx).UpdateConnectionStatus(Storage.ConnectionPresent);
                    }
                    Logger.Logger.logger.log("Connection Change. Connection present " + Storage.ConnectionPresent.ToString(), LogType.DEBUG);
                }

                if (intent.Action.Equals("Briteria.Opera.Notification"))
                {
                    // This is a probe from the service asking whether the UI is running. The
                    // answer goes back as a broadcast on the service's action.
                    if (intent.GetBooleanExtra("IsForOperaRunningChack", false))
                    {
                        Intent testRunningIntent = new Intent();
                        testRunningIntent.SetAction("Briteria.Opera.NotificationService");
                        testRunningIntent.PutExtra("OperaIsRunning", true);
                        context.SendBroadcast(testRunningIntent);
                    }
                    else
                    { //is a notification from service
                        // All three id lists must be present in the intent, even when empty,
                        // because each is converted to a list without a null check.
                        List<Java.Lang.Integer> discussions = intent.GetIntegerArrayListExtra("DiscussionIds").ToList<Java.Lang.Integer>();
                        List<Java.Lang.Integer> activities = intent.GetIntegerArrayListExtra("ActivityIds").ToList<Java.Lang.Integer>();
                        List<Java.Lang.Integer> alarms = intent.GetIntegerArrayListExtra("AlarmIds").ToList<Java.Lang.Integer>();
                        if (discussions.Count > 0)
                        {
                            activity = this.activities.Find(s => s.Equals("MessagesInOut"));
                            if (activity != null)
                            {
                                ((Briteria.Resources.Pages.MessagesInOut)activity._ctx).loadDiscussions(discussions);
                            }
                            activity = this.activities.Find(s => s.Equals("MessageView"));
                            if (activity != null)
                            {
                                ((Briteria.Resources.Pages.MessageView)activity._ctx).UpdateMessage(discussions);
                            }
                            activity = this.activities.Find(s => s.Equals("MainMenu"));
                            if (activity != null)
                                ((Briteria.Resources.Pages.MainMenu)activity._ctx).UpdateMessageNewCounter();
                        }
                        // For activities and alarms only the presence of ids matters. The ids
                        // themselves are not forwarded.
                        if (activities.Count > 0)
                        {
                            NotificationStorage.AddActivityNotification();
                            activity = this.activities.Find(s => s.Equals("MainMenu"));
                            if (activity != null)
                                ((Briteria.Resources.Pages.MainMenu)activity._ctx).UpdateActivityIcon(true);
                        }
                        if (alarms.Count > 0)
                        {
                            NotificationStorage.AddAlarmNotification();
                            activity = this.activities.Find(s => s.Equals("MainMenu"));
                            if (activity != null)
                                ((Briteria.Resources.Pages.MainMenu)activity._ctx).UpdatePLCAlarmIcon(true);
                        }
                    }
                }
                if (intent.Action.Equals("Briteria.Opera.Update"))
                {
                    Boolean loading = intent.GetBooleanExtra("Loading", false);
                    // LoadingType must be present, since it is compared with Equals below.
                    string type = intent.GetStringExtra("LoadingType");
                    Briteria.DataBuffer.Storage.ServiceLoadingRunning = loading;

                    if (type.Equals("UploadAtt"))
                    {
                        IList<string> loading_files = intent.GetStringArrayListExtra("LoadingFileList");
                        // A missing file list leaves the previously stored list unchanged.
                        if (loading_files != null)
                        {
                            Briteria.DataBuffer.Storage.UploadingFileList = loading_files.ToList<String>();
                        }
                    }
                    if (type.Equals("DownloadAtt"))
                    {
                        IList<string> loading_files = intent.GetStringArrayListExtra("LoadingFileList");
                        if (loading_files != null)
                        {
                            Briteria.DataBuffer.Storage.DownloadingFileList = loading_files.ToList<String>();
                        }
                        // -1 marks that no attachment finished, so icons are refreshed only for a
                        // real id.
                        int attId = intent.GetIntExtra("AttIdDownloaded", -1);
                        Briteria.DataBuffer.Storage.NowInDownloading = intent.GetStringExtra("FileNameDownloading");
                        activity = this.activities.Find(s => s.Equals("ActivityAttachments"));
                        if (activity != null && attId != -1)
                        {
                            ((Briteria.Resources.Pages.ActivityAttachments)activity._ctx).UpdateIcons(attId);
                        }
                    }
                    if (type.Equals("DownloadDoc"))
                    {
                        IList<string> loading_files = intent.GetStringArrayListExtra("LoadingFileList");
                        if (loading_files != null)
                        {
                            Briteria.DataBuffer.Storage.DownloadingDocFileList = loading_files.ToList<String>();
                        }
                        Briteria.DataBuffer.Storage.NowInDownloading = intent.GetStringExtra("FileNameDownloading");

                    }
                    // With a single entry, the one added by Init, the top screen is not refreshed
                    // through UActivity. MainMenu is refreshed below on its own.
                    if (this.activities.Count > 1)
                    {
                        activity = this.activities[(int)(this.activities.Count - 1)];
                        if (activity != null)
                        {
                            ((Briteria.Resources.UserControls.UActivity)activity._ctx).UpdateLoadingStatus();
                        }
                    }
                    activity = this.activities.Find(s => s.Equals("MainMenu"));
                    if (activity != null)
                    {
                        ((Briteria.Resources.Pages.MainMenu)activity._ctx).UpdateLoadingStatus();
                    }
                }
                if (intent.Action.Equals("com.google.android.c2dm.intent.REGISTRATION"))
                {

                    // Obtain the update message and the error (if any)
                    String newRegistrationId = intent.GetStringExtra("registration_id");
                    String error = intent.GetStringExtra("error");
                    String unregistered = intent.GetStringExtra("unregistered");  //Not use

                    // An error and a new id can arrive together, and the id branch then sets the
                    // final flag.
                    if (!string.IsNullOrEmpty(error))
                    {
                        Logger.Logger.logger.log("GCMRegistration error " + error, LogType.ERROR);
                        RRConfig.GCMRegistrationDone = false;
                    }

                    // Without a new id the registration counts as not done, whether or not an
                    // error was reported.
                    if (!string.IsNullOrEmpty(newRegistrationId))
                    {
                        //Save the device GCM in the server
                        rides.protocol.CmdSetGCMRegistrationId cmdToSend = new rides.protocol.CmdSetGCMRegistrationId();
                        cmdToSend.DeviceUId = RRConfig.UserDevice;
                        cmdToSend.GCMRegistrationId = newRegistrationId;
                        cmdToSend.Token = RRConfig.SessionToken;

                        rides.protocol.ResSetGCMRegistrationId resToGet;
                        try
                        {
                            // A failed call, or a response of another type caught by the cast
                            // inside the try, counts as an unsuccessful registration.
                            rides.protocol.ResBase resBase = await StaticUserIWebService.ExecuteTask(cmdToSend);
                            resToGet = (rides.protocol.ResSetGCMRegistrationId)resBase;
                        }
                        catch (System.Exception) { resToGet = new rides.protocol.ResSetGCMRegistrationId(); resToGet.Success = false; }

                        if (resToGet.Success)
                        {
                            RRConfig.GCMRegistrationDone = true;
                        }
                        else
                        {
                            RRConfig.GCMRegistrationDone = false;
                        }
                    }
                    else
                    {
                        RRConfig.GCMRegistrationDone = false;
                    }
                }
            }
        }
    }
}
