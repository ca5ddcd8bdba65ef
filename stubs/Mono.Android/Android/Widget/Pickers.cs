// Stand-in for Android.Widget PopupMenu, DatePicker, TimePicker, VideoView and MediaController (Mono.Android).
using System;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class PopupMenu : Java.Lang.Object
    {
        readonly Menu _menu = new Menu();

        public PopupMenu(Context context, View anchor)
        {
        }

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
        public event EventHandler<DismissEventArgs> DismissEvent;

        public virtual IMenu Menu => _menu;
        public virtual MenuInflater MenuInflater => new MenuInflater();

        public virtual void Show() => Device.ShowPopup(this);

        public virtual void Dismiss()
        {
            Device.HidePopup(this);
            DismissEvent?.Invoke(this, new DismissEventArgs());
        }

        internal bool Press(string title)
        {
            foreach (var item in _menu.Items)
                if (string.Equals(item.TitleFormatted?.ToString(), title, StringComparison.OrdinalIgnoreCase) || Device.IdName(item.ItemId) == title)
                {
                    // Pressing an item only hides the popup and raises MenuItemClick; on Android
                    // the menu also closes through its dismiss listener, so DismissEvent would
                    // fire there but does not here.
                    Device.HidePopup(this);
                    MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(true, item));
                    return true;
                }
            return false;
        }

        internal string Describe() => string.Join(" | ", _menu.Items.ConvertAll(i => i.TitleFormatted?.ToString()));

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item)
            {
                Handled = handled;
                Item = item;
            }

            public bool Handled { get; set; }
            public IMenuItem Item { get; }
        }

        public class DismissEventArgs : EventArgs
        {
        }
    }

    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context)
        {
        }

        public DatePicker(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public DateTime DateTime { get; set; } = DateTime.Today;
        public virtual bool CalendarViewShown { get; set; }
        public virtual bool SpinnersShown { get; set; }
        public ViewStates HeaderVisibility { get; set; } // the header (date title) above the calendar
        public event EventHandler<DateChangedEventArgs> DateChanged;

        // a finger's scroll (or tap on the calendar): the picker shows the date and tells its listener
        internal void Scroll(DateTime date)
        {
            DateTime = date;
            DateChanged?.Invoke(this, new DateChangedEventArgs());
        }

        public class DateChangedEventArgs : EventArgs
        {
        }
    }

    public class TimePicker : FrameLayout
    {
        public TimePicker(Context context) : base(context)
        {
        }

        public TimePicker(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public virtual int Hour { get; set; } = DateTime.Now.Hour;
        public virtual int Minute { get; set; } = DateTime.Now.Minute;
        /// <summary>
        /// The 12- or 24-hour choice is dropped; Android switches the picker's display.
        /// </summary>
        public virtual void SetIs24HourView(Java.Lang.Boolean is24HourView) { }
    }

    public class MediaController : FrameLayout
    {
        public MediaController(Context context) : base(context)
        {
        }
    }

    public class VideoView : View
    {
        public VideoView(Context context) : base(context)
        {
        }

        public VideoView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal string VideoPath;
        public virtual void SetMediaController(MediaController controller) { }
        public virtual void SetVideoPath(string path) => VideoPath = path;
        /// <summary>
        /// Start plays nothing and SetMediaController is ignored, unlike Android.
        /// </summary>
        public virtual void Start() { }
    }
}
