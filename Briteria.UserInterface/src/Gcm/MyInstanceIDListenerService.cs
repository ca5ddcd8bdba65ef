using Android.App;
using Android.Content;
using Android.Gms.Iid;

using Briteria.Common;

namespace Briteria.UserInterface.Gcm
{
    /// <summary>
    /// This service listen for InstanceIDs changes
    /// </summary>
    [Service(Exported = false), IntentFilter(new[] { "com.google.android.gms.iid.InstanceID" })]
    public class MyInstanceIDListenerService : InstanceIDListenerService
    {
        /// <summary>
        /// When a new token is found try to re-register on the server
        /// </summary>
        public override void OnTokenRefresh()
        {
            // The flag is set before RegistrationIntentService starts, so it is already true when
            // that service runs.
            AppSettings.GcmRegistrationRequired = true;
            var intent = new Intent(this, typeof(RegistrationIntentService));
            StartService(intent);
        }
    }
}
