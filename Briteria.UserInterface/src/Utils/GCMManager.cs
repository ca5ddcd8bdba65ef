/*
 * Requests a GCM registration for the given sender ID by starting the registration service intent
 * in the GMS package.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace Briteria.UserInterface.Utils
{
    public class GCMManager
    {
        public void SendGCMRegistration(string GCMApplicationID, Context ctx)
        {
            // Cleared first, so the flag is false even when the ID is empty or the request throws,
            // and any exception is swallowed.
            Briteria.Utils.RRConfig.GCMRegistrationDone = false;
            if (!String.IsNullOrEmpty(GCMApplicationID))
            {
                try
                {
                    Briteria.Utils.RRConfig.GCMApplicationId = GCMApplicationID;
                    Intent intent = new Intent("com.google.android.c2dm.intent.REGISTER");
                    intent.SetPackage("com.google.android.gms");
                    // The PendingIntent tells the registration service which app is registering.
                    intent.PutExtra("app", PendingIntent.GetBroadcast(ctx, 0, new Intent(), 0));
                    intent.PutExtra("sender", GCMApplicationID);
                    ctx.StartService(intent);
                }
                catch (System.Exception)
                {
                }
            }
            return;
        }
    }
}
