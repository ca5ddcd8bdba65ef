/*
 * Fetches a GCM token for the configured application id and registers it with the server through
 * ApiManager; IntentService runs this on a worker thread, and GcmRegistrationRequired records
 * whether another attempt is needed.
 */
using Android.App;
using Android.Content;
using Android.Gms.Gcm;
using Android.Gms.Iid;

using Briteria.Common;
using Briteria.Logger;
using Briteria.WebServiceBKGround;

namespace Briteria.UserInterface.Gcm
{
    [Service(Exported = false)]
    public class RegistrationIntentService : IntentService
    {
        static readonly object Locker = new object();

        public RegistrationIntentService() : base("RegistrationIntentService") { }

        protected override void OnHandleIntent(Intent intent)
        {
            try
            {
                // The static lock keeps token fetch and registration from overlapping across
                // instances.
                lock (Locker)
                {
                    var token = InstanceID.GetInstance(this).GetToken(AppSettings.GcmApplicationId, GoogleCloudMessaging.InstanceIdScope, null);
                    // A false server result sets the flag; an exception skips this line, leaving
                    // the flag unchanged, and is only logged.
                    AppSettings.GcmRegistrationRequired = !ApiManager.RegisterDeviceForGcmNotification(token);
                }
            }
            catch (System.Exception ex)
            {
                Logger.Logger.Default.Log("RegistrationIntentService - GCM registration failed", LogType.Error, ex);
            }
        }
    }
}
