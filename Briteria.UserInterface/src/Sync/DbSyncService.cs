/*
 * Runs a full database sync when the GCM Network Manager fires one of this app's tasks, and offers
 * static helpers to schedule and cancel those tasks. ScheduleOneOff and ScheduleRepeat register
 * tasks that name this service and one of two tags. When a task comes due, GCM binds with the
 * task-ready action and calls OnRunTask, which checks the tag and starts the sync through
 * AppServices.Sync. Any other bind returns a DbSyncServiceBinder wrapping this instance. The
 * cancel helpers remove tasks by tag, or all tasks for this service class.
 */
using System;
using Android.App;
using Android.Content;
using Android.Gms.Gcm;
using Android.OS;
using Android.Util;
using Java.Lang;
using Briteria.BusinessLogic;

namespace Briteria.UserInterface.Sync
{
    [IntentFilter(new[] { "com.google.android.gms.gcm.ACTION_TASK_READY" })]
    [Service(Exported = true, Permission = "com.google.android.gms.permission.BIND_NETWORK_TASK_SERVICE")]
    public class DbSyncService : GcmTaskService
    {
        // Tag of the one-off task; OnRunTask accepts it and CancelOneOff removes tasks carrying
        // it.
        public const string ONEOFF_TASK_TAG = "Briteria.Opera.DbSync.OneOff";
        public const string REPEAT_TASK_TAG = "Briteria.Opera.DbSync.Repeat";

        private static readonly string TAG = typeof(DbSyncService).Name;

        // Replaced on every bind that lacks the GCM task-ready action.
        private DbSyncServiceBinder _binder;

        // An unrecognized tag returns ResultFailure before any sync starts; both known tags fall
        // through to the same full-options sync call and report success once StartDbSync returns.
        public override int OnRunTask(TaskParams @params)
        {
            // we "switch" on any common tag we implement, as we should only ever run
            // our own tasks in this service, and for this app the tags are the same.

            // i.e. we don't want to use GcmNetworkManager.Instance.CancelAllTasks() and
            // have 'extraneous' task tags running that we don't know how to handle

            switch (@params.Tag)
            {
                case ONEOFF_TASK_TAG:
                    Log.Debug(TAG, $"oneoff task start running");
                    break;

                case REPEAT_TASK_TAG:
                    Log.Debug(TAG, $"repeating task start running");
                    break;
                default:
                    Log.Debug(TAG, $"unknown task tag");
                    return GcmTaskService.ResultFailure;
            }

            AppServices.Sync.StartDbSync(DbSyncOptions.All, 0);

            return GcmTaskService.ResultSuccess;
        }

        public override IBinder OnBind(Intent intent)
        {
            // Task-ready binds must reach the base GcmTaskService so the framework can deliver
            // OnRunTask; a null intent falls through to the local binder via the null-conditional
            // check.
            if (intent?.Action == "com.google.android.gms.gcm.ACTION_TASK_READY")
                return base.OnBind(intent);
            _binder = new DbSyncServiceBinder(this);
            return _binder;
        }

        #region Static Methods

        public static void ScheduleOneOff(Context context)
        {
            try
            {
                // Window of 0 to 10 seconds and any network state; SetUpdateCurrent(true) replaces
                // a pending task with the same tag instead of queuing a second one.
                var task = new OneoffTask.Builder()
                    .SetExecutionWindow(0, 10)
                    .SetService(Class.FromType(typeof(DbSyncService)))
                    .SetTag(ONEOFF_TASK_TAG)
                    .SetRequiredNetwork(Task.NetworkStateAny)
                    .SetUpdateCurrent(true)
                    .Build();

                GcmNetworkManager.GetInstance(context).Schedule(task);

                Log.Verbose(TAG, "oneoff task scheduled");

            }
            catch (System.Exception ex)
            {
                Log.Error(TAG, $"scheduling failed");
            }
        }

        // wifiOnly selects an unmetered network, otherwise any connected one; period and flex are
        // raised to minimums, e.g. period 15 and flex 0 become 30 and 10.
        public static void ScheduleRepeat(Context context, long period, long flex = 0, bool wifiOnly=true)
        {
            int requiredWifi = wifiOnly ? Task.NetworkStateUnmetered : Task.NetworkStateConnected;
            try
            {
                var task = new PeriodicTask.Builder()
                    .SetPeriod(System.Math.Max(period, 30L)) // at least 30s
                    .SetFlex(System.Math.Max(flex, 10L)) // at least 10s
                    .SetService(Class.FromType(typeof(DbSyncService)))
                    .SetTag(REPEAT_TASK_TAG)
                    .SetUpdateCurrent(true)
                    .SetRequiredNetwork(requiredWifi)
                    .Build();

                GcmNetworkManager.GetInstance(context).Schedule(task);

                Log.Verbose(TAG, $"repeating task scheduled");
            }
            catch (System.Exception ex)
            {
                Log.Error(TAG, $"scheduling failed");
            }
        }

        public static void CancelOneOff(Context context)
        {
            // Removes only the task with this tag that targets this service class.
            GcmNetworkManager.GetInstance(context).CancelTask(ONEOFF_TASK_TAG, Class.FromType(typeof(DbSyncService)));
        }

        public static void CancelRepeat(Context context)
        {
            GcmNetworkManager.GetInstance(context).CancelTask(REPEAT_TASK_TAG, Class.FromType(typeof(DbSyncService)));
        }

        public static void CancelAll(Context context)
        {
            // Removes every task targeting this service class, so both tags are cancelled.
            GcmNetworkManager.GetInstance(context).CancelAllTasks(Class.FromType(typeof(DbSyncService)));
        }
        #endregion
    }

    /// <summary>
    /// Returned to clients binding without the GCM action, giving them the service instance;
    /// IsBound is never set here and is left to the caller.
    /// </summary>
    public class DbSyncServiceBinder : Binder
    {
        public DbSyncServiceBinder(DbSyncService service)
        {
            Service = service;
        }

        public DbSyncService Service { get; private set; }
        public bool IsBound { get; set; }
    }
}
