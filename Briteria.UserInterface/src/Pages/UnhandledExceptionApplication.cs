/*
 * Sets up the application object so that unhandled exceptions are logged with the current page
 * name. It registers itself for activity lifecycle callbacks, and each created activity becomes
 * CurrentActivity; pages also assign that property in their own OnCreate. Both the Android and the
 * AppDomain unhandled-exception events go to WriteLogInformation, together with that activity's
 * simple class name.
 */
using System;
using Android.App;
using Android.Runtime;
using Briteria.Common;
using Briteria.Logger;

namespace Briteria.UserInterface.Pages
{
    /// <summary>
    /// Used to catch unhandled exceptions.
    ///  https://forums.xamarin.com/discussion/17532/handling-unhandled-exceptions-app-crashes
    ///  https://forums.xamarin.com/discussion/comment/70284/#Comment_70284
    /// </summary>
    [Application]
    class UnhandledExceptionApplication : Application, Application.IActivityLifecycleCallbacks
    {
        #region Properties
        /// <summary>
        /// Written by OnActivityCreated and by pages directly, and read when an exception is
        /// logged. It is never cleared, so it may still refer to a finished activity.
        /// </summary>
        Activity _currentActivity = null;
        public Activity CurrentActivity
        {
            get { return _currentActivity; }
            set { _currentActivity = value; }
        }
        #endregion
        /// <summary>
        /// The JNI handle constructor lets the runtime create this Application subclass.
        /// </summary>
        public UnhandledExceptionApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // Must come after base.OnCreate. It makes OnActivityCreated run for every activity
            // created afterwards.
            RegisterActivityLifecycleCallbacks(this);

            // UI exception handling
            AndroidEnvironment.UnhandledExceptionRaiser += (sender, args) =>
            {
                // Do logging, etc.

                WriteLogInformation(args.Exception, _currentActivity?.Class.SimpleName);
            };

            // Non-UI exception handling
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
            {
                // ExceptionObject may not be an Exception, in which case the cast gives null.
                WriteLogInformation(e.ExceptionObject as Exception, _currentActivity?.Class.SimpleName);
            };
        }

        #region Interface method
        public void OnActivityCreated(Activity activity, Android.OS.Bundle savedInstanceState)
        {
            // Records the activity at creation only. Returning to an earlier page does not reset
            // it here.
            _currentActivity = activity;
        }

        public void OnActivityDestroyed(Activity activity)
        {
            
        }

        public void OnActivityPaused(Activity activity)
        {
            
        }

        public void OnActivityResumed(Activity activity)
        {
           
        }

        public void OnActivitySaveInstanceState(Activity activity, Android.OS.Bundle outState)
        {
           
        }

        public void OnActivityStarted(Activity activity)
        {

        }

        public void OnActivityStopped(Activity activity)
        {

        }
        #endregion

        #region Private methods
        /// <summary>
        /// Write error in log file
        /// </summary>
        /// <param name="ex">Exception</param>
        /// <param name="classname">Page name are crash occurred</param>
        private void WriteLogInformation(Exception ex, string classname)
        {
            // The message holds the source tag, local time, page name, exception message and
            // configured park name. The exception object itself goes to the logger separately.
            string logMessage = string.Format("{0}: Date/Time : {1}\nPage Name : {2}\nExMessage : {3}\nPark Name : {4}",
                    "UnhandledExceptionApplication",
                    DateTime.Now,
                    classname,
                    ex.Message,
                    AppSettings.CurrentPark.Configuration.ParkName);
            Logger.Logger.Default.Log(logMessage, LogType.Error, ex);
        }
        #endregion
    }
}
