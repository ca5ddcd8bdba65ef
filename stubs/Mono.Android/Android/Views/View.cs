// Stand-in for Android.Views.View and ViewGroup (Mono.Android): views as objects with id, visibility, enabled,
// tag, children and their events; no measuring or drawing.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views.Animations;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public interface IViewParent
    {
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;
        IOnTouchListener _touchListener;

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public Context Context { get; }
        public virtual int Id { get; set; } = NoId;
        public virtual ViewStates Visibility { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public virtual Java.Lang.Object Tag { get; set; }
        /// <summary>Whether a touch stops here (Device.Click): set by a click handler, as on Android.</summary>
        public virtual bool Clickable { get; set; }
        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public IViewParent Parent { get; internal set; }
        public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }
        public virtual Drawable Background { get; set; }
        public virtual Resources Resources => Context?.Resources;
        public virtual Android.OS.IBinder WindowToken => null;
        /// <summary>
        /// These sizes are always zero because nothing is laid out; on Android they report the
        /// view's laid-out and measured pixels.
        /// </summary>
        public int Height => 0;
        public int Width => 0;
        public int MeasuredHeight => 0;
        public int MeasuredWidth => 0;
        public virtual int PaddingLeft { get; private set; }
        public virtual int PaddingRight { get; private set; }
        /// <summary>The resource id given to SetBackgroundResource (for the screen listing).</summary>
        internal int BackgroundResource;

        EventHandler _click;
        public event EventHandler Click { add { _click += value; Clickable = true; } remove => _click -= value; }
        public event EventHandler<LongClickEventArgs> LongClick;
        internal bool HasLongClick => LongClick != null;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<FocusChangeEventArgs> FocusChange;
        public event EventHandler<KeyEventArgs> KeyPress;

        public static View Inflate(Context context, int resource, ViewGroup root) => new LayoutInflater(context).Inflate(resource, root);

        public virtual View FindViewById(int id) => Id == id ? this : null;
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public virtual void SetOnTouchListener(IOnTouchListener l) => _touchListener = l;

        public virtual bool PerformClick()
        {
            bool handled = _click != null;
            _click?.Invoke(this, EventArgs.Empty);
            return handled;
        }

        public virtual bool CallOnClick() => PerformClick();

        public virtual bool PerformLongClick()
        {
            var e = new LongClickEventArgs(true);
            LongClick?.Invoke(this, e);
            return e.Handled;
        }

        public virtual bool OnTouchEvent(MotionEvent e) => false;

        internal bool DispatchTouch(MotionEvent e)
        {
            if (_touchListener != null && _touchListener.OnTouch(this, e))
                return true;
            if (Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled)
                    return true;
            }
            return OnTouchEvent(e);
        }

        internal void RaiseKeyPress(KeyEventArgs e) => KeyPress?.Invoke(this, e);

        /// <summary>
        /// FocusChange fires with true on every call and true is returned; Android raises it only
        /// when focus actually moves, and returns false for a view that cannot take focus.
        /// </summary>
        public bool RequestFocus()
        {
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            return true;
        }

        public bool Post(Action action) => new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(action);

        public virtual void SetBackgroundResource(int resid) => BackgroundResource = resid;
        /// <summary>
        /// The color is ignored and Background stays as it was, whereas Android replaces the
        /// background with a drawable of that color.
        /// </summary>
        public virtual void SetBackgroundColor(Color color) { }
        public virtual void SetBackgroundDrawable(Drawable background) => Background = background;
        /// <summary>
        /// Top and bottom padding are dropped, whereas Android keeps all four sides.
        /// </summary>
        public virtual void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingRight = right; }
        public virtual void SetMinimumHeight(int minHeight) { }
        public virtual void StartAnimation(Animation animation) { }
        public virtual void ClearAnimation() { }
        public virtual void Invalidate() { }
        public virtual void Draw(Canvas canvas) { }
        public virtual void RequestLayout() { }
        public virtual void ScrollTo(int x, int y) { }
        public virtual void Layout(int l, int t, int r, int b) { }
        public void Measure(int widthMeasureSpec, int heightMeasureSpec) { }
        public virtual void GetLocationOnScreen(int[] outLocation) { }

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public interface IOnCreateContextMenuListener
        {
        }

        public static class MeasureSpec
        {
            /// <summary>
            /// The size is ORed in without masking, so a size with bits in the two mode bits
            /// changes the mode; Android masks both parts.
            /// </summary>
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => size | (int)mode;
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) => Handled = handled;
            public bool Handled { get; set; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) => HasFocus = hasFocus;
            public bool HasFocus { get; }
        }

        public class KeyEventArgs : EventArgs
        {
            public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e)
            {
                Handled = handled;
                KeyCode = keyCode;
                Event = e;
            }

            public bool Handled { get; set; }
            public Keycode KeyCode { get; }
            public KeyEvent Event { get; }
        }
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 1073741824,
        AtMost = -2147483648
    }

    public abstract class ViewGroup : View, IViewParent
    {
        internal readonly List<View> Children = new List<View>();

        protected ViewGroup(Context context) : base(context)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs) : base(context)
        {
        }

        public int ChildCount => Children.Count;

        public override View FindViewById(int id)
        {
            if (Id == id)
                return this;
            foreach (var child in Children)
            {
                var found = child.FindViewById(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        public virtual View GetChildAt(int index) => index >= 0 && index < Children.Count ? Children[index] : null;

        public virtual void AddView(View child) => AddView(child, -1);

        public virtual void AddView(View child, int index)
        {
            // A child that already has a parent is moved silently, whereas Android throws when
            // such a child is added before being removed.
            if (child.Parent is ViewGroup old)
                old.RemoveView(child);
            child.Parent = this;
            // An index past the end appends the child here, whereas Android throws for an index
            // beyond the child count.
            Children.Insert(index < 0 || index > Children.Count ? Children.Count : index, child);
        }

        public virtual void AddView(View child, LayoutParams @params)
        {
            child.LayoutParameters = @params;
            AddView(child, -1);
        }

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            child.LayoutParameters = @params;
            AddView(child, index);
        }

        public virtual void RemoveView(View view)
        {
            if (Children.Remove(view))
                view.Parent = null;
        }


        public virtual void RemoveAllViews()
        {
            foreach (var child in Children)
                child.Parent = null;
            Children.Clear();
        }

        public void RequestDisallowInterceptTouchEvent(bool disallowIntercept) { }

        public class LayoutParams : Java.Lang.Object
        {
            public const int FillParent = -1;
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source) : this(source.Width, source.Height)
            {
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public MarginLayoutParams(LayoutParams source) : base(source)
            {
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }

            public virtual void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }
}
