using Android.App;
using Android.Content;
using Briteria.Logger;
using Briteria.UserInterface.Pages;

namespace Briteria.UserInterface.Receivers
{
    public class BroadcastManager
    {
        public const string ServerConnectivityChangeAction = "briteria.opera.broadcast.SERVER_CONNECTIVITY_CHANGE";

        private ConnectivityReceiver _receiver;

        public void Init(Context context)
        {
            if (_receiver == null)
            {
                _receiver = new ConnectivityReceiver();
                Application.Context.RegisterReceiver(_receiver, new IntentFilter(ServerConnectivityChangeAction));
            }
            UpdateReceiverContext(context);
        }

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
                var connected = intent.GetBooleanExtra("ConnectionAvailable", false);
                Logger.Logger.Default.Log("Server connection changed. Connection present " + connected, LogType.Info);
                (CurrentContext as UActivity)?.RunOnUiThread(() => ((UActivity)CurrentContext).UpdateConnectionStatus(connected));
            }
        }
    }
}
