// Stand-in for the smaller runtime pieces of Android.App / Android.OS / Android.Content (Mono.Android): running
// services, pending intents, AsyncTask (a thread-pool task whose result comes back on the UI thread),
// StrictMode, the vibrator (no hardware), and the callback interfaces activities and fragments implement.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;

namespace Android.App
{
    public class ActivityManager : Java.Lang.Object
    {
        public virtual IList<RunningServiceInfo> GetRunningServices(int maxNum)
        {
            return Device.RunningServices().Take(maxNum).Select(t => new RunningServiceInfo { Service = new ComponentName(Device.PackageName, t.FullName) }).ToList();
        }

        public class RunningServiceInfo : Java.Lang.Object
        {
            public ComponentName Service { get; set; }
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 134217728,
        Immutable = 67108864
    }

    public sealed class PendingIntent : Java.Lang.Object, Android.OS.IParcelable
    {
        internal Intent Intent;

        /// <summary>
        /// The request code and flags are ignored and each call gives a new PendingIntent, whereas
        /// Android returns the existing one for an equal intent and applies flags such as
        /// UpdateCurrent.
        /// </summary>
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent { Intent = intent };
        }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent { Intent = intent };
        }
    }

    public enum DialogFragmentStyle
    {
        Normal = 0,
        NoTitle = 1
    }
}

namespace Android.Content
{
    public interface IComponentCallbacks
    {
    }

    public interface IComponentCallbacks2 : IComponentCallbacks
    {
    }

    public interface IDialogInterfaceOnCancelListener
    {
    }

    public interface IDialogInterfaceOnDismissListener
    {
    }
}

namespace Android.OS
{
    public abstract class AsyncTask : Java.Lang.Object
    {
        public sealed class Status : Java.Lang.Object
        {
            public static Status Pending { get; } = new Status();
            public static Status Running { get; } = new Status();
            public static Status Finished { get; } = new Status();
        }

        internal Status _status = Status.Pending;

        public Status GetStatus() => _status;

        public AsyncTask Execute(params Java.Lang.Object[] @params)
        {
            ExecuteObjects(@params);
            return this;
        }

        internal abstract void ExecuteObjects(Java.Lang.Object[] @params);
    }

    public abstract class AsyncTask<TParams, TProgress, TResult> : AsyncTask
    {
        protected abstract TResult RunInBackground(params TParams[] @params);
        protected virtual void OnPreExecute() { }
        protected virtual void OnPostExecute(TResult result) { }

        internal override void ExecuteObjects(Java.Lang.Object[] @params) => Execute(System.Array.ConvertAll(@params, p => (TParams)(object)p));

        /// <summary>
        /// No check that the task already ran; Android's throws IllegalStateException on a second
        /// Execute.
        /// </summary>
        public AsyncTask<TParams, TProgress, TResult> Execute(params TParams[] @params)
        {
            _status = Status.Running;
            OnPreExecute();
            Task.Run(() => RunInBackground(@params)).ContinueWith(t =>
            {
                _status = Status.Finished;
                if (t.IsFaulted)
                    throw t.Exception.InnerException;
                OnPostExecute(t.Result);
            }, TaskScheduler.FromCurrentSynchronizationContext());
            return this;
        }
    }

    public sealed class StrictMode
    {
        /// <summary>
        /// Does nothing here; Android's applies the policy.
        /// </summary>
        public static void SetVmPolicy(VmPolicy policy) { }

        public sealed class VmPolicy
        {
            public sealed class Builder
            {
                public VmPolicy Build() => new VmPolicy();
            }
        }
    }

    public abstract class VibrationEffect : Java.Lang.Object
    {
        public static VibrationEffect CreateOneShot(long milliseconds, int amplitude) => new OneShot();

        sealed class OneShot : VibrationEffect
        {
        }
    }

    public abstract class Vibrator : Java.Lang.Object
    {
        public abstract bool HasVibrator { get; }
        public virtual void Vibrate(long milliseconds) { }
        public virtual void Vibrate(VibrationEffect vibe) { }
    }

    sealed class NoVibrator : Vibrator
    {
        /// <summary>
        /// The vibrator service always reports no vibrator here, and Vibrate calls do nothing.
        /// </summary>
        public override bool HasVibrator => false;
    }
}

namespace Android.Text
{
    public class SpannableString : Java.Lang.Object, ISpanned
    {
        public SpannableString(string source)
        {
            Boxed = source;
        }
    }
}

namespace Android.Util
{
    public class FloatMath
    {
        public static float Sqrt(float value) => MathF.Sqrt(value);
    }
}

namespace Android.Views
{
    public partial class Window
    {
        public interface ICallback
        {
        }
    }
}

namespace Android.Views.Accessibility
{
    public interface IAccessibilityEventSource
    {
    }
}

namespace Java.Interop
{
    public interface IJavaPeerable
    {
    }
}

namespace Java.Lang
{
    public class Thread : Object
    {
        public static void Sleep(long millis) => System.Threading.Thread.Sleep((int)millis);
    }

    public abstract class Enum : Object
    {
        public sealed override bool Equals(Object other) => ReferenceEquals(this, other);
    }

    /// <summary>
    /// Derives from System.Exception, not from Java.Lang.RuntimeException as in Mono.Android.
    /// </summary>
    public class IllegalArgumentException : System.Exception
    {
        public IllegalArgumentException()
        {
        }

        public IllegalArgumentException(string message) : base(message)
        {
        }
    }
}
