// Stand-in for Android.App.Application (Mono.Android).
using System;
using Android.Runtime;

namespace Android.App
{
    public partial class Application : Android.Content.ContextWrapper
    {
        public Application()
        {
        }

        /// <summary>
        /// Both arguments are ignored here, whereas in Mono.Android this constructor wraps the
        /// given Java handle.
        /// </summary>
        public Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        /// <summary>The application context; the running application once the host created it.</summary>
        public static Android.Content.Context Context { get; set; }

        public virtual void OnCreate()
        {
        }

        /// <summary>The host tells these of each activity it creates.</summary>
        internal readonly System.Collections.Generic.List<IActivityLifecycleCallbacks> LifecycleCallbacks = new System.Collections.Generic.List<IActivityLifecycleCallbacks>();

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => LifecycleCallbacks.Add(callback);

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Android.OS.Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Android.OS.Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }
}
