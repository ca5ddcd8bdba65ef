using Android.App;
using Android.Content;
using Android.Gms.Gcm;

using Briteria.Common;

namespace Briteria.UserInterface.Gcm
{
    [Service(Exported = false)]
    public class RegistrationIntentService : IntentService
    {
        static readonly object Locker = new object();

        public RegistrationIntentService() : base("RegistrationIntentService") { }

        protected override void OnHandleIntent(Intent intent)
        {
        }
    }
}
