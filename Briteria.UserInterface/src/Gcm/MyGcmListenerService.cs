/*
 * Receives GCM push messages and hands each one to OperaNotificationService by starting it with an
 * intent that carries the raw-notification action type, the sender and the data bundle; no
 * processing happens here.
 */
using Android.App;
using Android.Content;
using Android.Gms.Gcm;
using Android.Gms.Iid;
using Android.OS;

using Briteria.Common;
using Briteria.UserInterface.Services;
using Briteria.UserInterface;

namespace Briteria.UserInterface.Gcm
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.android.c2dm.intent.RECEIVE" })]
    public class MyGcmListenerService : GcmListenerService
    {
        static readonly string TAG = typeof(MyGcmListenerService).Name;

        // The sender and the data bundle are forwarded unchanged as extras.
        public override void OnMessageReceived(string from, Bundle data)
        {
            var intent = new Intent(this, typeof(OperaNotificationService));
            intent.PutExtra("briteria.opera.notification.ACTION_TYPE", (int)OperaNotificationService.ActionTypes.ReceiveRawNotification);
            intent.PutExtra("From", from);
            intent.PutExtra("Data", data);
            StartService(intent);
        }

        void SendNotification(string message)
        {
        }
    }
}
