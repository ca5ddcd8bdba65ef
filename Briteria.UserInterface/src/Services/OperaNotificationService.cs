using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Briteria.DataBuffer;
using Briteria.Logger;
using Briteria.UserInterface.Pages;

namespace Briteria.UserInterface.Services
{
    // The background notifier: MainMenu starts it, the GCM listener hands it the raw push notifications. The ids in
    // a push (ActivityIds, AlarmIds, DiscussionIds, comma separated) go to NotificationStorage; the open screens hear
    // of them (NotificationAction, to BroadcastManager); the notification shown opens Login with the extras it reads.
    [Service(Exported = false)]
    public class OperaNotificationService : Service
    {
        public const string ActionTypeExtra = "briteria.opera.notification.ACTION_TYPE";
        public const string NotificationAction = "Briteria.Opera.Notification";
        /// <summary>
        /// One fixed id, so each push replaces the notification already shown instead of stacking a
        /// new one.
        /// </summary>
        const int NotificationId = 1;

        public enum ActionTypes
        {
            None = 0,
            ReceiveRawNotification = 1
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // Any other intent, including the null intent a sticky restart delivers, only returns
            // Sticky.
            if (intent != null && intent.GetIntExtra(ActionTypeExtra, 0) == (int)ActionTypes.ReceiveRawNotification)
            {
                Logger.Logger.Default.Log("OperaNotificationService - raw notification from " + intent.GetStringExtra("From"), LogType.Info);
                var data = intent.GetBundleExtra("Data");
                var discussions = Ids(data, "DiscussionIds");
                var activities = Ids(data, "ActivityIds");
                var alarms = Ids(data, "AlarmIds");
                // Only discussion ids are stored. Activity and alarm ids only raise their flag.
                if (discussions.Count > 0)
                {
                    NotificationStorage.AddDiscussions(discussions);
                    NotificationStorage.AddMessageNotification();
                }
                if (activities.Count > 0)
                {
                    NotificationStorage.AddActivityNotification();
                }
                if (alarms.Count > 0)
                {
                    NotificationStorage.AddAlarmNotification();
                }

                var present = new Intent(NotificationAction);
                present.PutExtra("MessageNotificationPresent", discussions.Count > 0);
                present.PutExtra("ActivityNotificationPresent", activities.Count > 0);
                present.PutExtra("AlarmNotificationPresent", alarms.Count > 0);
                SendBroadcast(present);

                // Login gets the same three flags as the broadcast. UpdateCurrent with request
                // code 0 overwrites the extras of a pending intent already issued.
                var login = new Intent(this, typeof(Login)).PutExtras(present);
                var notification = new Notification.Builder(this)
                    .SetSmallIcon(Resource.Drawable.BriteriaLogo)
                    .SetContentTitle(AppResources.Login_NotificationStatus)
                    .SetContentText(data?.GetString("message"))
                    .SetAutoCancel(true)
                    .SetContentIntent(PendingIntent.GetActivity(this, 0, login, PendingIntentFlags.UpdateCurrent))
                    .Build();
                ((NotificationManager)GetSystemService(NotificationService)).Notify(NotificationId, notification);
            }
            return StartCommandResult.Sticky;
        }

        /// <summary>
        /// For example, "3, 12,,7" gives [3, 12, 7]. A null bundle or a missing key gives an empty
        /// list. A non-numeric entry makes int.Parse throw, which ends the command before anything
        /// is stored.
        /// </summary>
        static List<int> Ids(Bundle data, string key)
        {
            return (data?.GetString(key) ?? "").Split(',').Where(id => id.Trim().Length > 0).Select(id => int.Parse(id.Trim())).ToList();
        }

        /// <summary>
        /// Not bindable; only started.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }
    }
}
