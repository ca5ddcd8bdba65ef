// Stand-in for Google Play services GCM and Instance ID (Xamarin.GooglePlayServices.Gcm/Iid): the network manager runs the
// scheduled tasks of a GcmTaskService (the service started on the device, the task on a worker thread; one-off after its
// window start, periodic every period) while the device has Play services (Android.Device.PlayServices); without them
// nothing runs, as on a phone without them. Instance ID's token is made from the device's id. Messages come from the
// host (Android.Device.Push): the app's GcmListenerService gets each on a worker thread. Nothing calls Google.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Java.Lang;

namespace Android.Gms.Gcm
{
    public abstract class Task : Java.Lang.Object
    {
        public const int NetworkStateConnected = 0;
        public const int NetworkStateUnmetered = 1;
        public const int NetworkStateAny = 2;

        internal Class Service;
        internal string Tag;
        internal bool UpdateCurrent;
        internal long DelaySeconds;
        internal long PeriodSeconds;

        public abstract class Builder<TTask, TBuilder> : Java.Lang.Object where TTask : Task, new() where TBuilder : Builder<TTask, TBuilder>
        {
            protected readonly TTask Built = new TTask();

            public virtual TBuilder SetService(Class gcmTaskService) { Built.Service = gcmTaskService; return (TBuilder)this; }
            public virtual TBuilder SetTag(string tag) { Built.Tag = tag; return (TBuilder)this; }
            public virtual TBuilder SetRequiredNetwork(int requiredNetworkState) => (TBuilder)this;
            public virtual TBuilder SetUpdateCurrent(bool updateCurrent) { Built.UpdateCurrent = updateCurrent; return (TBuilder)this; }
            public virtual TTask Build() => Built;
        }
    }

    public class OneoffTask : Task
    {
        public class Builder : Builder<OneoffTask, Builder>
        {
            public virtual Builder SetExecutionWindow(long windowStartDelaySeconds, long windowEndDelaySeconds)
            {
                Built.DelaySeconds = windowStartDelaySeconds;
                return this;
            }
        }
    }

    public class PeriodicTask : Task
    {
        public class Builder : Builder<PeriodicTask, Builder>
        {
            public virtual Builder SetPeriod(long periodInSeconds) { Built.PeriodSeconds = periodInSeconds; return this; }
            public virtual Builder SetFlex(long flexInSeconds) => this;
        }
    }

    public class TaskParams : Java.Lang.Object
    {
        public TaskParams(string tag)
        {
            Tag = tag;
        }

        public virtual string Tag { get; }
    }

    public abstract class GcmTaskService : Service
    {
        public const int ResultSuccess = 0;
        public const int ResultFailure = 2;

        public abstract int OnRunTask(TaskParams @params);

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            System.Threading.Tasks.Task.Run(() => OnRunTask(new TaskParams(intent.GetStringExtra("tag"))));
            return StartCommandResult.NotSticky;
        }
    }

    public class GcmNetworkManager : Java.Lang.Object
    {
        public const int ResultSuccess = 0;
        public const int ResultFailure = 2;
        static readonly GcmNetworkManager Instance = new GcmNetworkManager();
        readonly Dictionary<(Type, string), Timer> _scheduled = new Dictionary<(Type, string), Timer>();

        public static GcmNetworkManager GetInstance(Context context) => Instance;

        public virtual void Schedule(Task task)
        {
            if (!Device.PlayServices)
                return;
            var key = (task.Service.Type, task.Tag);
            lock (_scheduled)
            {
                if (_scheduled.ContainsKey(key) && !task.UpdateCurrent)
                    return;
                CancelTask(task.Tag, task.Service);
                var period = task.PeriodSeconds > 0 ? TimeSpan.FromSeconds(task.PeriodSeconds) : Timeout.InfiniteTimeSpan;
                var first = task.PeriodSeconds > 0 ? period : TimeSpan.FromSeconds(task.DelaySeconds);
                _scheduled[key] = new Timer(_ => Run(task), null, first, period);
            }
        }

        static void Run(Task task)
        {
            if (Device.IsRunning) // the task starts the app's service on the device (OnCreate, OnStartCommand)
                Device.StartService(Device.App, new Intent(Device.App, task.Service.Type).SetAction("com.google.android.gms.gcm.ACTION_TASK_READY").PutExtra("tag", task.Tag));
        }

        public virtual void CancelTask(string tag, Class gcmTaskService)
        {
            lock (_scheduled)
                if (_scheduled.Remove((gcmTaskService.Type, tag), out var timer))
                    timer.Dispose();
        }

        public virtual void CancelAllTasks(Class gcmTaskService)
        {
            lock (_scheduled)
                foreach (var key in new List<(Type, string)>(_scheduled.Keys))
                    if (key.Item1 == gcmTaskService.Type)
                        CancelTask(key.Item2, gcmTaskService);
        }
    }

    public abstract class GcmListenerService : Service
    {
        public virtual void OnMessageReceived(string from, Bundle data) { }

        /// <summary>A message (extras "from", "data"): OnMessageReceived on a worker thread; the device is busy until it ends.</summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            var ui = SynchronizationContext.Current;
            ui?.OperationStarted();
            System.Threading.Tasks.Task.Run(() => OnMessageReceived(intent.GetStringExtra("from"), intent.GetBundleExtra("data"))).ContinueWith(t =>
            {
                if (t.Exception != null)
                    Device.Crashes.Add(t.Exception.InnerException);
                ui?.OperationCompleted();
            });
            return StartCommandResult.NotSticky;
        }
    }

    public class GoogleCloudMessaging : Java.Lang.Object
    {
        public const string InstanceIdScope = "GCM";
    }
}

namespace Android.Gms.Iid
{
    public class InstanceIDListenerService : Android.App.Service
    {
        public virtual void OnTokenRefresh() { }
    }

    public class InstanceID : Java.Lang.Object
    {
        /// <summary>The sender the app last asked a token for (the "from" of the messages it gets).</summary>
        internal static string Sender;

        public static InstanceID GetInstance(Context context) => new InstanceID();

        /// <summary>The registration token of this app on this device for the sender; without Play services the
        /// call fails as on a phone (SERVICE_NOT_AVAILABLE).</summary>
        public virtual string GetToken(string authorizedEntity, string scope, Bundle extras)
        {
            if (!Device.PlayServices)
                throw new System.IO.IOException("SERVICE_NOT_AVAILABLE");
            Sender = authorizedEntity;
            return Device.DeviceId + ":" + scope + "-" + authorizedEntity;
        }
    }
}

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    /// <summary>Play services are there when the device has them (Android.Device.PlayServices).</summary>
    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public virtual int IsGooglePlayServicesAvailable(Context context) => Device.PlayServices ? ConnectionResult.Success : ConnectionResult.ServiceMissing;

        public bool IsUserResolvableError(int errorCode) => errorCode == ConnectionResult.ServiceMissing;

        /// <summary>The "get Play services" dialog, shown on the activity; its button opens the store (an outside
        /// app) for the activity's result with requestCode.</summary>
        public virtual bool ShowErrorDialogFragment(Activity activity, int errorCode, int requestCode)
        {
            var store = new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=com.google.android.gms"));
            new AlertDialog.Builder(activity).SetMessage("This app won't run without Google Play services, which are missing from your phone.")
                .SetPositiveButton("Get Google Play services", (s, e) => Device.StartActivity(activity, store, requestCode)).Create().Show();
            return true;
        }
    }
}
