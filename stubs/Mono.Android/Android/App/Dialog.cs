// Stand-in for Android.App.Dialog, AlertDialog(.Builder), ProgressDialog, DatePickerDialog and TimePickerDialog
// (Mono.Android): a shown dialog is recorded on its activity's screen, where a host or test reads it and
// presses its buttons (Android.Device.PressDialogButton).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Java.Lang;

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        Window _window;

        public Dialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public string Title { get; private set; }
        internal View ContentView;
        internal bool Cancelable = true;
        public virtual bool IsShowing { get; internal set; }
        public virtual Window Window => _window ?? (_window = new Window(Context));

        public event EventHandler DismissEvent;

        public void SetTitle(string title) => Title = title;
        public virtual void SetCancelable(bool flag) => Cancelable = flag;
        public virtual void SetContentView(int layoutResID) => ContentView = new LayoutInflater(Context).Inflate(layoutResID, null);
        public virtual void SetContentView(View view) => ContentView = view;
        public T FindViewById<T>(int id) where T : View => (T)ContentView?.FindViewById(id);

        public virtual void Show()
        {
            Device.ShowDialog(this);
        }

        public virtual void Hide()
        {
            Device.HideDialog(this);
        }

        public virtual void Dismiss()
        {
            if (!IsShowing && !Device.IsRecorded(this))
                return;
            Device.HideDialog(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Cancel()
        {
            // Only dismisses; Android's Cancel also runs the cancel listener before dismissing.
            Dismiss();
        }

        /// <summary>The dialog's buttons (which → text), for the screen listing.</summary>
        internal virtual IEnumerable<KeyValuePair<int, string>> ButtonTexts() => Array.Empty<KeyValuePair<int, string>>();
        internal virtual string MessageText => null;
        internal virtual bool Press(int which) => false;
    }

    public class AlertDialog : Dialog
    {
        internal readonly SortedDictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons =
            new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>)>();
        string _message;

        public AlertDialog(Context context) : base(context)
        {
        }

        internal override string MessageText => _message;

        public void SetMessage(string message) => _message = message;
        /// <summary>
        /// The icon is ignored here, as is the Builder's SetIcon.
        /// </summary>
        public void SetIcon(int iconId) { }
        public void SetView(View view) => ContentView = view;

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            Buttons[whichButton] = (text, handler);
        }

        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler)
        {
            SetButton((int)DialogButtonType.Positive, text, handler);
        }

        internal override IEnumerable<KeyValuePair<int, string>> ButtonTexts()
        {
            foreach (var b in Buttons)
                yield return new KeyValuePair<int, string>(b.Key, b.Value.Text);
        }

        internal override bool Press(int which)
        {
            if (!Buttons.TryGetValue(which, out var b))
                return false;
            b.Handler?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
            return true;
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog _dialog;

            public Builder(Context context)
            {
                _dialog = new AlertDialog(context);
            }

            public Builder SetTitle(string title) { _dialog.SetTitle(title); return this; }
            public Builder SetTitle(int titleId) { _dialog.SetTitle(Device.ResourceString(titleId)); return this; }
            public Builder SetMessage(string message) { _dialog.SetMessage(message); return this; }
            public Builder SetMessage(ICharSequence message) { _dialog.SetMessage(message?.ToString()); return this; }
            public Builder SetMessage(int messageId) { _dialog.SetMessage(Device.ResourceString(messageId)); return this; }
            public virtual Builder SetCancelable(bool cancelable) { _dialog.SetCancelable(cancelable); return this; }
            public virtual Builder SetIcon(int iconId) { return this; }
            public virtual Builder SetView(View view) { _dialog.SetView(view); return this; }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.SetButton((int)DialogButtonType.Positive, text, handler);
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.SetButton((int)DialogButtonType.Negative, text, handler);
                return this;
            }

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.SetButton((int)DialogButtonType.Neutral, text, handler);
                return this;
            }

            /// <summary>
            /// Returns the same dialog on every call, so later Builder calls change a dialog
            /// already created; Android's Create makes a new AlertDialog each time.
            /// </summary>
            public virtual AlertDialog Create() => _dialog;

            public virtual AlertDialog Show()
            {
                _dialog.Show();
                return _dialog;
            }
        }
    }

    /// <summary>
    /// Shows no progress indicator here; it is a plain alert dialog with no extra members.
    /// </summary>
    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context)
        {
        }
    }

    public class DatePickerDialog : AlertDialog
    {
        DateTime _date;

        /// <summary>
        /// The date changes only through UpdateDate, as no picker is shown; monthOfYear is
        /// zero-based as in Android, so month 0 with day 15 gives 15 January.
        /// </summary>
        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            UpdateDate(year, monthOfYear, dayOfMonth);
            SetButton((int)DialogButtonType.Positive, "OK", (s, e) => callBack?.Invoke(this, new DateSetEventArgs(_date)));
            SetButton((int)DialogButtonType.Negative, "Cancel", null);
        }

        public virtual void UpdateDate(int year, int month, int dayOfMonth) => _date = new DateTime(year, month + 1, dayOfMonth);

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(DateTime date)
            {
                Date = date;
            }

            public DateTime Date { get; }
        }
    }

    public class TimePickerDialog : AlertDialog
    {
        int _hourOfDay, _minute;

        /// <summary>
        /// is24HourView is ignored, and the time changes only through UpdateTime.
        /// </summary>
        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            UpdateTime(hourOfDay, minute);
            SetButton((int)DialogButtonType.Positive, "OK", (s, e) => callBack?.Invoke(this, new TimeSetEventArgs(_hourOfDay, _minute)));
            SetButton((int)DialogButtonType.Negative, "Cancel", null);
        }

        public virtual void UpdateTime(int hourOfDay, int minuteOfHour)
        {
            _hourOfDay = hourOfDay;
            _minute = minuteOfHour;
        }

        public class TimeSetEventArgs : EventArgs
        {
            public TimeSetEventArgs(int hourOfDay, int minute)
            {
                HourOfDay = hourOfDay;
                Minute = minute;
            }

            public int HourOfDay { get; }
            public int Minute { get; }
        }
    }
}

namespace Android.Content
{
    public interface IDialogInterface
    {
        void Dismiss();
        void Cancel();
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}
