// Stand-in: the running side of the in-process device (not an Android API): the UI thread, the app's
// Application, the activity back stack and its lifecycle, services, broadcasts, permissions, and what the
// screen shows (dialogs, popup menus, toasts, intents for outside apps, crashes).
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android
{
    public static partial class Device
    {
        static Looper _ui;
        static Assembly _appAssembly;
        static readonly List<Activity> _stack = new List<Activity>();
        static readonly Dictionary<Type, Service> _services = new Dictionary<Type, Service>();
        static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> _receivers = new List<(BroadcastReceiver, IntentFilter)>();
        static readonly List<Android.Widget.PopupMenu> _popups = new List<Android.Widget.PopupMenu>();
        static readonly List<Dialog> _orphanDialogs = new List<Dialog>();
        static (Activity Caller, int RequestCode, Intent Intent)? _outsideForResult;
        static int _serviceStartId;


        /// <summary>The assembly holding the app's activities (default: the Resource class's).</summary>
        public static Assembly AppAssembly
        {
            get => _appAssembly ?? ResourceClass?.Assembly;
            set => _appAssembly = value;
        }

        /// <summary>Toasts shown since last taken, oldest first.</summary>
        public static List<string> Toasts { get; } = new List<string>();

        /// <summary>Intents no app activity handles (browser, camera...): "printed" by the device.</summary>
        public static List<string> OutsideIntents { get; } = new List<string>();

        /// <summary>Exceptions that escaped to the UI loop (a crash on a phone).</summary>
        public static List<Exception> Crashes { get; } = new List<Exception>();

        public static Application App { get; private set; }
        public static Activity CurrentActivity => _stack.LastOrDefault();
        public static IReadOnlyList<Activity> Activities => _stack.ToList();
        public static bool IsRunning => _ui != null;

        /// <summary>The device's id, kept in the device folder.</summary>
        public static string DeviceId
        {
            get
            {
                var file = Path.Combine(Root, "device-id");
                if (!File.Exists(file))
                    File.WriteAllText(file, Guid.NewGuid().ToString("N").Substring(0, 16));
                return File.ReadAllText(file).Trim();
            }
        }

        // ---- start and stop --------------------------------------------------------------------------------

        /// <summary>Starts the UI thread, creates the app's [Application] and starts its MainLauncher activity
        /// (or <paramref name="launcher"/>), then waits until the device is idle.</summary>
        public static void Start(Type launcher = null)
        {
            Stop();
            _ui = Looper.StartMain(OnCrash);
            Run(() =>
            {
                var appType = AppTypes().FirstOrDefault(t => t.IsDefined(typeof(ApplicationAttribute)) && typeof(Application).IsAssignableFrom(t));
                App = appType == null ? new Application() : (Application)CreateInstance(appType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                Application.Context = App;
                App.OnCreate();
                var main = launcher ?? AppTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                    ?? throw new InvalidOperationException("no activity with MainLauncher = true in " + AppAssembly);
                Launch(App, new Intent(App, main).SetAction("android.intent.action.MAIN"), -1);
            });
            WaitIdle();
        }

        /// <summary>Stops the UI thread and forgets the running app (the device folder stays).</summary>
        public static void Stop()
        {
            _ui?.Quit();
            _ui = null;
            Looper.MainLooper = null;
            LooperSynchronizationContext.PendingOperations = 0;
            _stack.Clear();
            _services.Clear();
            _receivers.Clear();
            _popups.Clear();
            _orphanDialogs.Clear();
            _outsideForResult = null;
            NfcListener = null;
            Android.Locations.LocationManager.Listeners.Clear();
            lock (Notifications)
                Notifications.Clear();
            Toasts.Clear();
            OutsideIntents.Clear();
            Crashes.Clear();
        }

        internal static IEnumerable<Type> AppTypes()
        {
            if (AppAssembly == null)
                return Type.EmptyTypes;
            try
            {
                return AppAssembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }

        /// <summary>An app class by full or simple name.</summary>
        public static Type FindAppType(string name)
        {
            return AppTypes().FirstOrDefault(t => t.FullName == name) ?? AppTypes().FirstOrDefault(t => t.Name == name)
                ?? AppTypes().FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase));
        }

        static object CreateInstance(Type type, params object[] args)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var ctor = type.GetConstructor(all, null, args.Select(a => a.GetType()).ToArray(), null);
            return ctor != null ? ctor.Invoke(args) : Activator.CreateInstance(type, true);
        }

        static void OnCrash(Exception ex)
        {
            Crashes.Add(ex);
            try
            {
                AndroidEnvironment.Raise(ex);
            }
            catch (Exception)
            {
            }
        }

        // ---- the UI thread ---------------------------------------------------------------------------------

        static Looper Ui => _ui ?? throw new InvalidOperationException("the device is not started (Device.Start)");

        /// <summary>Runs <paramref name="action"/> on the UI thread and waits for it; its exception is rethrown.</summary>
        public static void Run(Action action)
        {
            if (Thread.CurrentThread == Ui.Thread)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Ui.Post(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static T Run<T>(Func<T> func)
        {
            T result = default;
            Run(() => { result = func(); });
            return result;
        }

        internal static void RunOnUiThread(Action action)
        {
            if (Thread.CurrentThread == Ui.Thread)
                action();
            else
                Ui.Post(action);
        }

        internal static void Post(Action action) => Ui.Post(action);

        /// <summary>Waits until the UI queue is empty, nothing is due soon and no async void handler is still
        /// running; false when <paramref name="timeoutMillis"/> passed first.</summary>
        public static bool WaitIdle(int timeoutMillis = 15000)
        {
            var sw = Stopwatch.StartNew();
            long quietSince = -1;
            while (sw.ElapsedMilliseconds < timeoutMillis)
            {
                if (_ui == null)
                    return true;
                if (_ui.IsIdle(300) && LooperSynchronizationContext.PendingOperations <= 0)
                {
                    if (quietSince < 0)
                        quietSince = sw.ElapsedMilliseconds;
                    else if (sw.ElapsedMilliseconds - quietSince >= 60)
                        return true;
                }
                else
                    quietSince = -1;
                Thread.Sleep(5);
            }
            return false;
        }

        // ---- activities ------------------------------------------------------------------------------------

        internal static bool IsTaskRoot(Activity a) => _stack.IndexOf(a) == 0;

        internal static void StartActivity(Context from, Intent intent, int requestCode)
        {
            Post(() => Launch(from, intent, requestCode));
        }

        static Type ResolveActivity(Intent intent)
        {
            if (intent.ComponentType != null)
                return intent.ComponentType;
            if (intent.Action == null)
                return null;
            return AppTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t)
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions?.Contains(intent.Action) == true));
        }

        static void Launch(Context from, Intent intent, int requestCode)
        {
            var caller = from as Activity;
            var type = ResolveActivity(intent);
            if (type == null)
            {
                OutsideIntents.Add(intent.ToString());
                if (caller != null && requestCode >= 0)
                    _outsideForResult = (caller, requestCode, intent);
                return;
            }
            var top = CurrentActivity;
            // ClearTop here keeps the existing instance and hands it the new intent even without
            // SingleTop. On Android, a standard activity started with ClearTop alone is finished
            // and created anew.
            if ((intent.Flags & ActivityFlags.ClearTop) != 0 && _stack.FirstOrDefault(x => x.GetType() == type) is Activity existing)
            {
                foreach (var above in _stack.Skip(_stack.IndexOf(existing) + 1).Reverse().ToList())
                    FinishNow(above, false);
                existing.Intent = intent;
                existing.PerformNewIntent(intent);
                ResumeTop();
                return;
            }
            var a = (Activity)Activator.CreateInstance(type, true);
            a.Intent = intent;
            a.Caller = requestCode >= 0 ? caller : null;
            a.RequestCode = requestCode;
            _stack.Add(a);
            if (top != null && top.LifeState == Activity.State.Resumed)
                Pause(top);
            a.PerformCreate(null);
            a.LifeState = Activity.State.Created;
            App?.LifecycleCallbacks.ForEach(c => c.OnActivityCreated(a, null));
            if (!a.IsFinishing)
            {
                a.PerformStart();
                a.LifeState = Activity.State.Started;
                a.PerformResume();
                a.LifeState = Activity.State.Resumed;
            }
            if (top != null && top.LifeState == Activity.State.Paused && _stack.Contains(top))
                Stop(top);
        }

        static void Pause(Activity a)
        {
            a.PerformPause();
            a.LifeState = Activity.State.Paused;
        }

        static void Stop(Activity a)
        {
            a.PerformStop();
            a.LifeState = Activity.State.Stopped;
        }

        static void ResumeTop()
        {
            var t = CurrentActivity;
            if (t == null || t.IsFinishing || t.LifeState == Activity.State.Resumed)
                return;
            if (t.LifeState == Activity.State.Stopped)
                t.PerformRestart();
            if (t.LifeState != Activity.State.Paused)
                t.PerformStart();
            t.PerformResume();
            t.LifeState = Activity.State.Resumed;
        }

        internal static void Finish(Activity a)
        {
            if (a.IsFinishing)
                return;
            a.IsFinishing = true;
            Post(() => FinishNow(a, true));
        }

        internal static void FinishActivity(Activity caller, int requestCode)
        {
            foreach (var a in _stack.Where(x => x.Caller == caller && x.RequestCode == requestCode).ToList())
                Finish(a);
        }

        internal static void Recreate(Activity a)
        {
            Post(() =>
            {
                int i = _stack.IndexOf(a);
                if (i < 0)
                    return;
                FinishNow(a, false);
                var b = (Activity)Activator.CreateInstance(a.GetType(), true);
                b.Intent = a.Intent;
                b.Caller = a.Caller;
                b.RequestCode = a.RequestCode;
                _stack.Insert(Math.Min(i, _stack.Count), b);
                b.PerformCreate(null);
                b.LifeState = Activity.State.Created;
                ResumeTop();
            });
        }

        static void FinishNow(Activity a, bool resumeNext)
        {
            bool wasTop = a == CurrentActivity;
            if (!_stack.Contains(a))
                return;
            a.IsFinishing = true;
            if (a.LifeState == Activity.State.Resumed)
                Pause(a);
            if (a.LifeState == Activity.State.Paused || a.LifeState == Activity.State.Started)
                Stop(a);
            a.PerformDestroy();
            a.LifeState = Activity.State.Destroyed;
            _stack.Remove(a);
            a.Dialogs.Clear();
            if (a.Caller != null && _stack.Contains(a.Caller))
                a.Caller.PerformActivityResult(a.RequestCode, a.ResultCode, a.ResultData);
            if (wasTop && resumeNext)
                ResumeTop();
        }

        /// <summary>An outside app started for a result (camera, file picker...) returns to its caller.</summary>
        public static bool ReturnFromOutside(Result result, Intent data = null)
        {
            if (_outsideForResult == null)
                return false;
            var (caller, code, intent) = _outsideForResult.Value;
            _outsideForResult = null;
            if (result == Result.Ok && CameraFile != null && intent.GetParcelableExtra(Provider.MediaStore.ExtraOutput) is Net.Uri output)
            {
                File.Copy(CameraFile, output.LocalPath, true);
                CameraFile = null;
            }
            Run(() => caller.PerformActivityResult(code, result, data));
            return true;
        }

        // ---- permissions -----------------------------------------------------------------------------------

        static string PermissionsFile => Path.Combine(Root, "permissions.txt");

        /// <summary>
        /// A permission never requested reads as denied here. Android grants normal permissions
        /// declared in the manifest at install, without any request.
        /// </summary>
        static HashSet<string> Granted() => new HashSet<string>(File.Exists(PermissionsFile) ? File.ReadAllLines(PermissionsFile) : new string[0]);

        /// <summary>Granted once asked: the device's user says yes to every request.</summary>
        public static Permission CheckPermission(string permission) => Granted().Contains(permission) ? Permission.Granted : Permission.Denied;

        /// <summary>
        /// Every requested permission is granted with no prompt and written to the device folder,
        /// so it stays granted across Stop and Start. On Android the user is asked and can deny.
        /// </summary>
        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            var granted = Granted();
            granted.UnionWith(permissions);
            File.WriteAllLines(PermissionsFile, granted);
            Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray()));
        }

        // ---- services and broadcasts -----------------------------------------------------------------------

        internal static ComponentName StartService(Context from, Intent intent)
        {
            var type = intent.ComponentType ?? AppTypes().FirstOrDefault(t => typeof(Service).IsAssignableFrom(t)
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions?.Contains(intent.Action) == true));
            if (type == null)
                return null;
            Post(() =>
            {
                if (!_services.TryGetValue(type, out var service))
                {
                    service = (Service)Activator.CreateInstance(type, true);
                    _services[type] = service;
                    service.OnCreate();
                }
                service.OnStartCommand(intent, StartCommandFlags.None, ++_serviceStartId);
            });
            return new ComponentName(PackageName, type.FullName);
        }

        internal static bool StopService(Intent intent)
        {
            var type = intent.ComponentType;
            if (type == null || !_services.ContainsKey(type))
                return false;
            Post(() =>
            {
                if (_services.Remove(type, out var service))
                    service.OnDestroy();
            });
            return true;
        }

        internal static IEnumerable<Type> RunningServices() => _services.Keys.ToList();

        internal static void StopService(Service service)
        {
            StopService(new Intent(App, service.GetType()));
        }

        internal static void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            _receivers.Add((receiver, filter));
        }

        internal static void SendBroadcast(Context from, Intent intent)
        {
            Post(() =>
            {
                var targets = _receivers.Where(r => r.Filter.Actions.Contains(intent.Action)).Select(r => r.Receiver).ToList();
                targets.AddRange(AppTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract
                        && (t == intent.ComponentType || t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions?.Contains(intent.Action) == true)))
                    .Select(t => (BroadcastReceiver)Activator.CreateInstance(t, true)));
                foreach (var r in targets)
                    r.OnReceive(App, intent);
            });
        }

        // ---- what the screen shows -------------------------------------------------------------------------

        internal static void ShowToast(string text)
        {
            lock (Toasts)
                Toasts.Add(text);
        }

        internal static void ShowDialog(Dialog d)
        {
            RunOnUiThread(() =>
            {
                var list = (d.Context as Activity ?? CurrentActivity)?.Dialogs ?? _orphanDialogs;
                if (!list.Contains(d))
                    list.Add(d);
                d.IsShowing = true;
            });
        }

        internal static void HideDialog(Dialog d)
        {
            RunOnUiThread(() =>
            {
                foreach (var a in _stack)
                    a.Dialogs.Remove(d);
                _orphanDialogs.Remove(d);
                d.IsShowing = false;
            });
        }

        internal static bool IsRecorded(Dialog d) => _orphanDialogs.Contains(d) || _stack.Any(a => a.Dialogs.Contains(d));

        /// <summary>The dialogs showing over the current screen, oldest first.</summary>
        public static IReadOnlyList<Dialog> Dialogs => (CurrentActivity?.Dialogs ?? new List<Dialog>()).Concat(_orphanDialogs).ToList();

        internal static void ShowPopup(Android.Widget.PopupMenu p) => RunOnUiThread(() => _popups.Add(p));
        internal static void HidePopup(Android.Widget.PopupMenu p) => RunOnUiThread(() => _popups.Remove(p));

        /// <summary>Takes (and clears) the toasts shown so far.</summary>
        public static List<string> TakeToasts()
        {
            lock (Toasts)
            {
                var list = Toasts.ToList();
                Toasts.Clear();
                return list;
            }
        }
    }
}
