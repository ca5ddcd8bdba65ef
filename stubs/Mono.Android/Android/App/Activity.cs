// Stand-in for Android.App.Activity (Mono.Android): the lifecycle is driven by the in-process device
// (Android.Device), which keeps the back stack; the content view is built from the app's layout XML.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Activity : ContextThemeWrapper
    {
        internal enum State { New, Created, Started, Resumed, Paused, Stopped, Destroyed }

        internal State LifeState;
        internal Activity Caller;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal View ContentView;
        internal readonly List<Dialog> Dialogs = new List<Dialog>();
        Window _window;

        public virtual Intent Intent { get; set; }
        public Application Application => Application.Context as Application;
        public bool IsFinishing { get; internal set; }
        public virtual bool IsTaskRoot => Device.IsTaskRoot(this);
        string _title;
        public string Title { get => _title ?? (_title = (Attribute.GetCustomAttribute(GetType(), typeof(ActivityAttribute)) as ActivityAttribute)?.Label); set => _title = value; } // the manifest label by default
        public virtual ScreenOrientation RequestedOrientation { get; set; }
        public virtual Window Window => _window ?? (_window = new Window(this));
        public virtual IWindowManager WindowManager => new WindowManager();
        public virtual LayoutInflater LayoutInflater => new LayoutInflater(this);
        public virtual MenuInflater MenuInflater => new MenuInflater();
        /// <summary>
        /// Always null here; Android's returns the view that has focus in the window.
        /// </summary>
        public virtual View CurrentFocus => null;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        protected virtual Dialog OnCreateDialog(int id) => null;

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        /// <summary>
        /// Returns true for every key and handles back on key down, whereas Android's returns false
        /// for keys it leaves alone and handles back on key up.
        /// </summary>
        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
                OnBackPressed();
            return true;
        }

        public virtual bool OnTouchEvent(MotionEvent e) => false;
        /// <summary>
        /// Goes straight to OnTouchEvent, whereas Android's first dispatches the event to the
        /// window's views.
        /// </summary>
        public virtual bool DispatchTouchEvent(MotionEvent ev) => OnTouchEvent(ev);

        internal void PerformCreate(Bundle b) => OnCreate(b);
        internal void PerformStart() => OnStart();
        internal void PerformRestart() => OnRestart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        internal bool PerformKeyDown(Keycode keyCode) => OnKeyDown(keyCode, new KeyEvent(KeyEventActions.Down, keyCode));

        public virtual void SetContentView(int layoutResID)
        {
            ContentView = LayoutInflater.Inflate(layoutResID, null);
        }

        public virtual void SetContentView(View view)
        {
            ContentView = view;
        }

        public virtual void SetContentView(View view, ViewGroup.LayoutParams @params)
        {
            view.LayoutParameters = @params;
            ContentView = view;
        }

        public virtual View FindViewById(int id) => ContentView?.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public virtual void Finish()
        {
            Device.Finish(this);
        }

        public virtual void FinishActivity(int requestCode)
        {
            Device.FinishActivity(this, requestCode);
        }

        public virtual void Recreate()
        {
            Device.Recreate(this);
        }

        public void SetResult(Result resultCode)
        {
            SetResult(resultCode, null);
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public override void StartActivity(Intent intent)
        {
            Device.StartActivity(this, intent, -1);
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            Device.StartActivity(this, intent, requestCode);
        }

        /// <summary>
        /// The options bundle is ignored.
        /// </summary>
        public virtual void StartActivityForResult(Intent intent, int requestCode, Bundle options)
        {
            StartActivityForResult(intent, requestCode);
        }

        public void StartActivityForResult(Type activityType, int requestCode)
        {
            StartActivityForResult(new Intent(this, activityType), requestCode);
        }

        public void RunOnUiThread(Action action)
        {
            Device.RunOnUiThread(action);
        }

        public void RunOnUiThread(Java.Lang.IRunnable action)
        {
            Device.RunOnUiThread(action.Run);
        }

        /// <summary>
        /// Does nothing here; Android's sets the animations for the next transition.
        /// </summary>
        public virtual void OverridePendingTransition(int enterAnim, int exitAnim)
        {
        }

        public void ShowDialog(int id)
        {
            // OnCreateDialog runs on every call here, whereas Android's keeps the dialog made for
            // an id and reuses it.
            OnCreateDialog(id)?.Show();
        }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Device.RequestPermissions(this, permissions, requestCode);
        }
    }
}
