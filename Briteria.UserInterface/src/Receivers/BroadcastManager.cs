using Android.App;
using Android.Content;
using Briteria.DataBuffer;
using Briteria.Logger;
using Briteria.UserInterface.Pages;
using Briteria.UserInterface.Services;

namespace Briteria.UserInterface.Receivers
{
    /// <summary>
    /// Holds one app-wide receiver for server connectivity and notification broadcasts, and
    /// forwards them to the page currently set.
    /// </summary>
    public class BroadcastManager
    {
        public const string ServerConnectivityChangeAction = "briteria.opera.broadcast.SERVER_CONNECTIVITY_CHANGE";

        private ConnectivityReceiver _receiver;

        public void Init(Context context)
        {
            // Registered once on Application.Context so it does not depend on any single activity.
            // Later Init calls only change the target page.
            if (_receiver == null)
            {
                _receiver = new ConnectivityReceiver();
                var filter = new IntentFilter(ServerConnectivityChangeAction);
                filter.AddAction(OperaNotificationService.NotificationAction);
                Application.Context.RegisterReceiver(_receiver, filter);
            }
            UpdateReceiverContext(context);
        }

        /// <summary>
        /// Pages pass themselves here when they become current. The receiver reacts only for
        /// MainMenu or UActivity targets.
        /// </summary>
        public void UpdateReceiverContext(Context context)
        {
            if (_receiver != null)
            {
                _receiver.CurrentContext = context;
            }
        }

        class ConnectivityReceiver : BroadcastReceiver
        {
            public Context CurrentContext { get; set; }

            public override void OnReceive(Context context, Intent intent)
            {
                // Notification broadcasts return early so they are never handled as connectivity
                // changes.
                if (intent.Action == OperaNotificationService.NotificationAction)
                {
                    // a push notification: the main menu, when on screen, lights its icons and counters
                    if (CurrentContext is MainMenu menu)
                    {
                        if (intent.GetBooleanExtra("ActivityNotificationPresent", false))
                        {
                            menu.UpdateActivityIcon(true);
                            menu.ReceivedNewActivityFromNotifier();
                        }
                        if (intent.GetBooleanExtra("AlarmNotificationPresent", false))
                        {
                            menu.UpdatePlcAlarmIcon(true);
                        }
                        if (intent.GetBooleanExtra("MessageNotificationPresent", false))
                        {
                            // Discarded task: the count update runs without being awaited.
                            _ = menu.UpdateNewMessageCountIcon(NotificationStorage.AnyMessageNotification("MainMenu"));
                        }
                    }
                    return;
                }
                // A broadcast without the extra is treated as disconnected.
                var connected = intent.GetBooleanExtra("ConnectionAvailable", false);
                // The status update runs through the current page's RunOnUiThread. It is skipped
                // when the target is not a UActivity.
                Logger.Logger.Default.Log("Server connection changed. Connection present " + connected, LogType.Info);
                (CurrentContext as UActivity)?.RunOnUiThread(() => ((UActivity)CurrentContext).UpdateConnectionStatus(connected));
            }
        }
    }
}
