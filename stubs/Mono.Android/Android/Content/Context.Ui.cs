// Stand-in for the runtime side of Android.Content.Context (Mono.Android): starting activities and services,
// broadcasts and system services, done by the in-process device (Android.Device).
using System;
using Android.Views;

namespace Android.Content
{
    public abstract partial class Context
    {
        public const string ActivityService = "activity";
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public const string TelephonyService = "phone";
        public const string VibratorService = "vibrator";
        public const string WifiService = "wifi";
        public const string WindowService = "window";

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual void StartActivity(Intent intent)
        {
            Device.StartActivity(this, intent, -1);
        }

        public void StartActivity(Type type)
        {
            StartActivity(new Intent(this, type));
        }

        public virtual ComponentName StartService(Intent service)
        {
            return Device.StartService(this, service);
        }

        public virtual bool StopService(Intent name)
        {
            return Device.StopService(name);
        }

        /// <summary>
        /// Always returns null; Android's returns the current sticky broadcast matching the filter,
        /// if any.
        /// </summary>
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Device.RegisterReceiver(receiver, filter);
            return null;
        }

        public virtual void SendBroadcast(Intent intent)
        {
            Device.SendBroadcast(this, intent);
        }

        /// <summary>
        /// Gives a new object on each call, whereas Android hands out one cached service per
        /// context.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case LayoutInflaterService: return new LayoutInflater(this);
                case InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
                case ConnectivityService: return new Android.Net.ConnectivityManager();
                case TelephonyService: return new Android.Telephony.TelephonyManager();
                case WindowService: return new WindowManager();
                case ActivityService: return new Android.App.ActivityManager();
                case VibratorService: return new Android.OS.NoVibrator();
                case WifiService: return new Android.Net.Wifi.WifiManager();
                case LocationService: return new Android.Locations.LocationManager();
                case NotificationService: return new Android.App.NotificationManager();
                default: return null;
            }
        }
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper()
        {
        }

        /// <summary>
        /// The base context is ignored; Android's ContextWrapper forwards its calls to it.
        /// </summary>
        public ContextWrapper(Context @base)
        {
        }
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string packageName, string className)
        {
            PackageName = packageName;
            ClassName = className;
        }

        public string PackageName { get; }
        public string ClassName { get; }
    }
}

namespace Android.Views
{
    public class ContextThemeWrapper : Android.Content.ContextWrapper
    {
    }
}
