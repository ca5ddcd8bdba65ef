// Stand-in for Android.Views Window, IWindowManager, Display, key/touch events, gravity and soft-input flags
// (Mono.Android): a desktop-sized screen and plain event objects.
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace Android.Views
{
    public partial class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
        }

        public SoftInput SoftInputMode { get; private set; }

        public virtual void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
    }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public class Display : Java.Lang.Object
    {
        /// <summary>
        /// Every display has this fixed size and density, whereas Android reports the real screen's
        /// metrics.
        /// </summary>
        internal const int WidthPixels = 1080, HeightPixels = 1920;

        public virtual void GetSize(Point outSize)
        {
            outSize.X = WidthPixels;
            outSize.Y = HeightPixels;
        }

        public virtual void GetMetrics(DisplayMetrics outMetrics)
        {
            outMetrics.WidthPixels = WidthPixels;
            outMetrics.HeightPixels = HeightPixels;
            outMetrics.Density = 2.625f;
        }
    }

    [Flags]
    public enum SoftInput
    {
        StateHidden = 2,
        StateAlwaysHidden = 3,
        StateVisible = 4,
        StateAlwaysVisible = 5,
        AdjustResize = 16,
        AdjustPan = 32,
        AdjustNothing = 48
    }

    [Flags]
    public enum GravityFlags
    {
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        CenterVertical = 16,
        Center = 17
    }

    public enum Keycode
    {
        Back = 4,
        Enter = 66,
        Del = 67
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
        /// <summary>
        /// This is always the null character, whereas Android returns the key's printed label.
        /// </summary>
        public virtual char DisplayLabel => '\0';

        public interface ICallback
        {
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        Outside = 4,
        PointerDown = 5,
        PointerUp = 6,
        Pointer2Down = 261,
        Pointer2Up = 262
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        readonly float _x, _y;

        public MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            _x = x;
            _y = y;
        }

        public MotionEventActions Action { get; set; }
        /// <summary>
        /// Only one pointer is ever reported, and the index-taking getters ignore the index;
        /// Android keeps coordinates per pointer.
        /// </summary>
        public int PointerCount => 1;
        public float GetX() => _x;
        public float GetY() => _y;
        public float GetX(int pointerIndex) => _x;
        public float GetY(int pointerIndex) => _y;
    }

    public class GestureDetector : Java.Lang.Object
    {
        readonly IOnGestureListener _listener;

        public GestureDetector(IOnGestureListener listener)
        {
            _listener = listener;
        }

        public GestureDetector(Context context, IOnGestureListener listener) : this(listener)
        {
        }

        public virtual bool OnTouchEvent(MotionEvent ev)
        {
            // Only down and up are passed on, and every up counts as a single tap; Android's
            // detector also finds long presses, scrolls and flings, and drops taps that moved or
            // lasted too long.
            return ev.Action == MotionEventActions.Down ? _listener.OnDown(ev) : ev.Action == MotionEventActions.Up && _listener.OnSingleTapUp(ev);
        }

        public interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
            void OnLongPress(MotionEvent e);
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
            void OnShowPress(MotionEvent e);
            bool OnSingleTapUp(MotionEvent e);
        }

        public interface IOnDoubleTapListener
        {
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener, IOnDoubleTapListener
        {
            public virtual bool OnDoubleTap(MotionEvent e) => false;
            public virtual bool OnDown(MotionEvent e) => false;
            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
            public virtual void OnLongPress(MotionEvent e) { }
            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;
            public virtual void OnShowPress(MotionEvent e) { }
            public virtual bool OnSingleTapUp(MotionEvent e) => false;
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 2.625f;
        public int WidthPixels { get; set; } = Android.Views.Display.WidthPixels;
        public int HeightPixels { get; set; } = Android.Views.Display.HeightPixels;
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2
    }

    /// <summary>The attributes of a layout element (android:* and app attributes by local name).</summary>
    public interface IAttributeSet
    {
        string GetAttributeValue(string namespaceUri, string name);
    }

    public sealed class Log
    {
        static int Write(string level, string tag, string msg)
        {
            System.Diagnostics.Debug.WriteLine(level + "/" + tag + ": " + msg);
            // This always returns 0, whereas Android's Log methods return the number of bytes
            // written.
            return 0;
        }

        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Verbose(string tag, string msg) => Write("V", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);
    }
}

namespace Android.Graphics
{
    public class Point : Java.Lang.Object
    {
        public int X { get; set; }
        public int Y { get; set; }
    }
}
