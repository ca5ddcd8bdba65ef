/*
 * Runs file transfers as Google Play services GCM network tasks. The static Schedule methods
 * register a one-off or periodic task under a fixed tag, and GcmNetworkManager later calls
 * OnRunTask with that tag, which starts the transfer through AppServices.Sync. The Cancel methods
 * remove tasks by the same tags. OnBind hands out either the GCM binding or a
 * FileTransferServiceBinder.
 */
using System;
using System.Linq;
using Briteria.BusinessLogic;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Gms.Gcm;
using Java.Lang;
using Android.App;

namespace Briteria.UserInterface.Sync
{
	[Service(Exported = true, Permission = "com.google.android.gms.permission.BIND_NETWORK_TASK_SERVICE")]
	[IntentFilter(new[] { "com.google.android.gms.gcm.ACTION_TASK_READY" })]

	public class FileTransferService : GcmTaskService
    {
		private static readonly string TAG = typeof(FileTransferService).Name;

		public const string ONEOFF_TASK_TAG = "Briteria.Opera.FileTransfer.OneOff";
		public const string REPEAT_TASK_TAG = "Briteria.Opera.FileTransfer.Repeat";

		private FileTransferServiceBinder _binder;

		// Only the two known tags start a transfer; any other tag is reported as failed and
		// nothing runs. Success is returned once StartFileTransfer returns.
		public override int OnRunTask(TaskParams @params)
        {
			switch (@params.Tag)
			{
				case ONEOFF_TASK_TAG:
					Log.Debug(TAG, "oneoff task start running");
					break;
				case REPEAT_TASK_TAG:
					Log.Debug(TAG, "repeating task start running");
					break;
				default:
					Log.Debug(TAG, "unknown task tag");
					return GcmNetworkManager.ResultFailure;
			}

            AppServices.Sync.StartFileTransfer();
			return GcmNetworkManager.ResultSuccess;
		}

		public override IBinder OnBind(Intent intent)
		{
			// Binding requests from GCM carry the task-ready action and go to the base class,
			// which dispatches OnRunTask; any other bind gets a fresh binder wrapping this
			// service.
			if (intent?.Action == "com.google.android.gms.gcm.ACTION_TASK_READY")
				return base.OnBind(intent);
			_binder = new FileTransferServiceBinder(this);
			return _binder;
		}

		public static void ScheduleOneOff(Context context)
		{
			try
			{
				// SetUpdateCurrent replaces a pending task with the same tag, so repeated calls
				// leave a single pending one-off transfer; a scheduling exception is only logged.
				var task = new OneoffTask.Builder()
				.SetExecutionWindow(0L, 10L) // start within the next 10 seconds
				.SetService(Class.FromType(typeof(FileTransferService)))
				.SetTag(ONEOFF_TASK_TAG)
				.SetRequiredNetwork(Task.NetworkStateAny)
				.SetUpdateCurrent(true)
				.Build();

				GcmNetworkManager.GetInstance(context).Schedule(task);
				Log.Verbose(TAG, "oneoff task scheduled");
			}
			catch (System.Exception)
			{
				Log.Error(TAG, "scheduling failed");
			}
		}

		public static void ScheduleRepeat(Context context, long period, long flex = 0, bool wifiOnly = true)
		{
			// Wi-Fi only maps to an unmetered network requirement; otherwise any connected network
			// is accepted.
			int network = wifiOnly ? Task.NetworkStateUnmetered : Task.NetworkStateConnected;

			try
			{
				// Period and flex are in seconds and raised to at least 30 and 10, so with period
				// 5 and flex 0 the task runs every 30 seconds with a 10-second flex window.
				var task = new PeriodicTask.Builder()
					.SetPeriod(System.Math.Max(period, 30))
					.SetFlex(System.Math.Max(flex, 10))
				.SetService(Class.FromType(typeof(FileTransferService)))
				.SetTag(REPEAT_TASK_TAG)
				.SetUpdateCurrent(true)
				.SetRequiredNetwork(network)
				.Build();

				GcmNetworkManager.GetInstance(context).Schedule(task);
				Log.Verbose(TAG, "repeating task scheduled");
			}
			catch (System.Exception)
			{
				Log.Error(TAG, "scheduling failed");
			}
		}

		public static void CancelOneOff(Context context)
		{
			var gcm = GcmNetworkManager.GetInstance(context);
			gcm.CancelTask(ONEOFF_TASK_TAG, Class.FromType(typeof(FileTransferService)));
		}

		public static void CancelRepeat(Context context)
		{
			var gcm = GcmNetworkManager.GetInstance(context);
			gcm.CancelTask(REPEAT_TASK_TAG, Class.FromType(typeof(FileTransferService)));
		}

		// Cancels every task scheduled for this service, covering both tags at once.
		public static void CancelAll(Context context)
		{
			var gcm = GcmNetworkManager.GetInstance(context);
			gcm.CancelAllTasks(Class.FromType(typeof(FileTransferService)));
		}
	}

	public class FileTransferServiceBinder : Binder
	{
		public FileTransferServiceBinder(FileTransferService service)
		{
			Service = service;
		}

		public FileTransferService Service { get; private set; }

		public bool IsBound { get; set; }
	}
}
