// Stand-in for Android.App.Service and IntentService (Mono.Android): started by the device on the UI thread
// (OnCreate, OnStartCommand), an IntentService handling each intent on a worker thread.
using System.Threading.Tasks;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1
    }

    [System.Flags]
    public enum StartCommandFlags
    {
        None = 0
    }

    public abstract class Service : ContextWrapper
    {
        public Application Application => Application.Context as Application;

        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual void OnDestroy() { }
        public virtual IBinder OnBind(Intent intent) => null;

        public void StopSelf()
        {
            Device.StopService(this);
        }
    }

    public abstract class IntentService : Service
    {
        protected IntentService(string name)
        {
        }

        protected IntentService()
        {
        }

        protected abstract void OnHandleIntent(Intent intent);

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // Each intent gets its own pool task, so several may run at once; Android's
            // IntentService handles them in turn on one worker thread.
            Task.Run(() => OnHandleIntent(intent)).ContinueWith(t => StopSelf());
            return StartCommandResult.NotSticky;
        }
    }
}
