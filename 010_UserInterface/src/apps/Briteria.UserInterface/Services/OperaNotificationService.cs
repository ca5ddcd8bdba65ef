using Android.App;
using Android.Content;
using Android.OS;
using Briteria.Logger;

namespace Briteria.UserInterface.Services
{
    // The background notifier: MainMenu starts it, the GCM listener hands it the raw push notifications.
    [Service(Exported = false)]
    public class OperaNotificationService : Service
    {
        public const string ActionTypeExtra = "briteria.opera.notification.ACTION_TYPE";

        public enum ActionTypes
        {
            None = 0,
            ReceiveRawNotification = 1
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (intent != null && intent.GetIntExtra(ActionTypeExtra, 0) == (int)ActionTypes.ReceiveRawNotification)
            {
                Logger.Logger.Default.Log("OperaNotificationService - raw notification from " + intent.GetStringExtra("From"), LogType.Info);
            }
            return StartCommandResult.Sticky;
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }
    }
}
