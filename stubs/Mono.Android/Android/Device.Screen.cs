// Stand-in: the user's side of the in-process device (not an Android API): what the current screen shows as
// plain text, and the actions a host (stubs/AndroidHost) or a test does on it: click or long-press, type, pick a
// list item, press a dialog button, go back, start an activity. Each action runs on the UI thread, then waits until idle.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android
{
    public static partial class Device
    {
        // ---- finding views ---------------------------------------------------------------------------------

        /// <summary>The root views of the screen, topmost first: the last dialog's content, then the activity's.</summary>
        static IEnumerable<View> Roots()
        {
            foreach (var d in Dialogs.Reverse())
                if (d.ContentView != null)
                    yield return d.ContentView;
            if (CurrentActivity?.ContentView != null)
                yield return CurrentActivity.ContentView;
        }

        static IEnumerable<View> Tree(View v)
        {
            yield return v;
            if (v is ViewGroup g)
                foreach (var c in g.Children.ToList())
                    foreach (var d in Tree(c))
                        yield return d;
        }

        /// <summary>The view with this id name (or, when none has it, this text) on the current screen; NAME#N: the N-th
        /// (from 0) with it, as list rows and table cells repeat their ids; null if none.</summary>
        public static View Find(string idOrText)
        {
            return Run(() =>
            {
                var all = Roots().SelectMany(Tree).ToList();
                var nth = Regex.Match(idOrText, @"^(.+)#(\d+)$");
                return Named(all, idOrText).FirstOrDefault()
                    ?? (nth.Success ? Named(all, nth.Groups[1].Value).ElementAtOrDefault(int.Parse(nth.Groups[2].Value)) : null);
            });
        }

        /// <summary>The views with this id name, in screen order, or, when none has it, those showing this text.</summary>
        static IEnumerable<View> Named(List<View> all, string name)
        {
            var byId = all.Where(v => IdName(v.Id) == name).ToList();
            return byId.Count > 0 ? byId : all.Where(v => v is TextView t && t.Text == name);
        }

        public static T Find<T>(string idOrText) where T : View => (T)Find(idOrText);

        static View Shown(string id)
        {
            var v = Find(id) ?? throw new InvalidOperationException("no view " + id + " on " + ScreenName());
            for (var p = v; p != null; p = p.Parent as View)
                if (p.Visibility != ViewStates.Visible)
                    throw new InvalidOperationException(id + " is not visible");
            return v;
        }

        // ---- actions ---------------------------------------------------------------------------------------

        /// <summary>A tap on the view: its click (a check box toggles).</summary>
        public static void Click(string id) => Touch(Shown(id), id, false);

        /// <summary>A long press on the view: its long click.</summary>
        public static void LongClick(string id) => Touch(Shown(id), id, true);

        /// <summary>A touch lands, as on a device, on the view or its nearest ancestor that takes it (clickable, or
        /// for a long press with a long-click handler), or on a view beneath one of them; a list row that does not
        /// take it goes to its list.</summary>
        static void Touch(View v, string id, bool longPress)
        {
            Run(() =>
            {
                for (var p = v; p != null; p = p.Parent as View)
                {
                    var taker = Takes(p, longPress) ? p : Beneath(p, longPress);
                    if (taker != null)
                    {
                        // A disabled view that takes the touch throws here, whereas on Android it
                        // consumes the touch and runs no click.
                        if (!taker.Enabled)
                            throw new InvalidOperationException((IdName(taker.Id) ?? id) + " is disabled");
                        if (longPress) taker.PerformLongClick(); else taker.PerformClick();
                        return;
                    }
                    if (p.Parent is AdapterView list)
                    {
                        // The position is the row's child index and is also passed as the id,
                        // whereas Android adds the first visible position and passes the adapter's
                        // item id.
                        int position = list.Children.IndexOf(p);
                        if (!(longPress ? list.PerformItemLongClick(p, position, position) : list.TapItem(position)))
                            throw new InvalidOperationException((IdName(list.Id) ?? "the list") + " has no item click");
                        return;
                    }
                }
                throw new InvalidOperationException("nothing on " + id + " takes a " + (longPress ? "long press" : "tap"));
            });
            WaitIdle();
        }

        /// <summary>Types <paramref name="text"/> into a text field (replacing its text).</summary>
        public static void TypeText(string id, string text)
        {
            var v = Shown(id) as TextView ?? throw new InvalidOperationException(id + " is no text field");
            Run(() => v.Text = text);
            WaitIdle();
        }

        static bool Takes(View v, bool longPress) => longPress ? v.HasLongClick : v.Clickable;

        /// <summary>In a layout whose children stack (relative, frame), a sibling added before the view that fills the
        /// layout lies beneath it (e.g. a tile's image under its badge): it takes the touch the view does not take.</summary>
        static View Beneath(View v, bool longPress)
        {
            if (!(v.Parent is RelativeLayout || v.Parent is FrameLayout))
                return null;
            // Only siblings that fill the layout count, since no bounds are measured here, whereas
            // Android checks each sibling against the touch point.
            return ((ViewGroup)v.Parent).Children.TakeWhile(s => s != v).LastOrDefault(s => s.Visibility == ViewStates.Visible && Takes(s, longPress)
                && s.LayoutParameters?.Width == ViewGroup.LayoutParams.MatchParent && s.LayoutParameters.Height == ViewGroup.LayoutParams.MatchParent);
        }

        /// <summary>A tap on item <paramref name="position"/> of a list, grid or spinner: the row's own click when
        /// it takes one, else the list's item click.</summary>
        public static void Item(string list, int position)
        {
            var v = Shown(list) as AdapterView ?? throw new InvalidOperationException(list + " is no list");
            Touch(Run(() => v.GetChildAt(position)) ?? throw new InvalidOperationException(list + " has no item " + position), list, false);
        }

        /// <summary>Presses a button of the topmost dialog (by its text or positive/negative/neutral) or picks a
        /// popup menu item.</summary>
        public static void PressDialogButton(string button)
        {
            Run(() =>
            {
                var popup = _popups.LastOrDefault();
                if (popup != null && popup.Press(button))
                    return;
                var d = Dialogs.LastOrDefault() ?? throw new InvalidOperationException("no dialog");
                var which = d.ButtonTexts().Where(b => string.Equals(b.Value, button, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(((DialogButtonType)b.Key).ToString(), button, StringComparison.OrdinalIgnoreCase)).Select(b => (int?)b.Key).FirstOrDefault();
                if (which == null || !d.Press(which.Value))
                    throw new InvalidOperationException("the dialog has no button " + button);
            });
            WaitIdle();
        }

        /// <summary>Sets the date picker dialog on screen to <paramref name="date"/> and confirms it, or else scrolls the
        /// first date picker on screen to it.</summary>
        public static void PickDate(DateTime date)
        {
            Run(() =>
            {
                if (Dialogs.LastOrDefault() is DatePickerDialog d)
                {
                    d.UpdateDate(date.Year, date.Month - 1, date.Day);
                    d.Press((int)DialogButtonType.Positive);
                }
                else
                    Picker<DatePicker>().Scroll(date);
            });
            WaitIdle();
        }

        /// <summary>Sets the time picker dialog on screen to <paramref name="time"/> and confirms it, or else the
        /// first time picker on screen.</summary>
        public static void PickTime(TimeSpan time)
        {
            Run(() =>
            {
                if (Dialogs.LastOrDefault() is TimePickerDialog d)
                {
                    d.UpdateTime(time.Hours, time.Minutes);
                    d.Press((int)DialogButtonType.Positive);
                }
                else
                {
                    var picker = Picker<TimePicker>();
                    picker.Hour = time.Hours;
                    picker.Minute = time.Minutes;
                }
            });
            WaitIdle();
        }

        static T Picker<T>() where T : View
            => Roots().SelectMany(Tree).OfType<T>().FirstOrDefault() ?? throw new InvalidOperationException("no " + typeof(T).Name + " on " + ScreenName());

        /// <summary>The back key: closes a popup or cancelable dialog, returns from an outside app, or goes to
        /// the activity's back handling.</summary>
        public static void Back()
        {
            if (_outsideForResult != null)
                ReturnFromOutside(Result.Canceled);
            else
                Run(() =>
                {
                    if (_popups.Count > 0)
                        _popups.Last().Dismiss();
                    else if (Dialogs.LastOrDefault() is Dialog d)
                    {
                        if (d.Cancelable)
                            d.Cancel();
                    }
                    else
                        CurrentActivity?.PerformKeyDown(Keycode.Back);
                });
            WaitIdle();
        }

        /// <summary>Starts an app activity by class name, from the current one.</summary>
        public static void StartActivity(string name)
        {
            var type = FindAppType(name);
            if (type == null || !typeof(Activity).IsAssignableFrom(type))
                throw new InvalidOperationException("no activity " + name);
            Run(() => ((Context)CurrentActivity ?? App).StartActivity(new Intent(App, type)));
            WaitIdle();
        }

        /// <summary>The host's "start": what a phone lets an outside program start, the app's launcher activity or
        /// one its manifest marks exported; the app's other activities only the app starts (StartActivity).</summary>
        static void StartFromOutside(string name)
        {
            var type = FindAppType(name);
            if (type != null && type.GetCustomAttribute<ActivityAttribute>()?.MainLauncher != true && !Android.Content.PM.PackageManager.IsExported(type.FullName))
                throw new InvalidOperationException(name + " is not exported: only the app starts it");
            StartActivity(name);
        }

        /// <summary>The NFC reader, switched on, reads a tag with this identifier and hands it to the app if it
        /// listens (Plugin.NFC's StartListening).</summary>
        static bool ReadNfcTag(string text)
        {
            if (!NfcEnabled || NfcListener == null)
                return false;
            Run(() => NfcListener(text));
            WaitIdle();
            return true;
        }

        // ---- the screen as text ----------------------------------------------------------------------------

        static string ScreenName() => CurrentActivity?.GetType().Name ?? "(no activity)";

        /// <summary>The current screen: the activity, its views (id, type, text, state), dialogs and menus.</summary>
        public static string Describe()
        {
            return Run(() =>
            {
                var sb = new StringBuilder();
                sb.Append("screen ").Append(ScreenName()).Append('\n');
                if (CurrentActivity?.ContentView != null)
                    Describe(CurrentActivity.ContentView, 1, sb);
                foreach (var d in Dialogs)
                {
                    sb.Append("dialog");
                    if (!string.IsNullOrEmpty(d.Title)) sb.Append(" \"").Append(d.Title).Append('"');
                    if (!string.IsNullOrEmpty(d.MessageText)) sb.Append(" \"").Append(d.MessageText).Append('"');
                    foreach (var b in d.ButtonTexts())
                        sb.Append(" [").Append(b.Value).Append(']');
                    sb.Append('\n');
                    if (d.ContentView != null)
                        Describe(d.ContentView, 1, sb);
                }
                foreach (var p in _popups)
                    sb.Append("menu ").Append(p.Describe()).Append('\n');
                return sb.ToString();
            });
        }

        static void Describe(View v, int depth, StringBuilder sb, string prefix = "")
        {
            var id = IdName(v.Id);
            var line = new StringBuilder();
            if (v is TextView t)
            {
                if (t.Text.Length > 0) line.Append(" \"").Append(t.Text.Replace("\n", "\\n")).Append('"');
                else if (!string.IsNullOrEmpty(t.Hint)) line.Append(" hint=\"").Append(t.Hint).Append('"');
            }
            if (v is CompoundButton c) line.Append(c.Checked ? " [x]" : " [ ]");
            if (v is ImageView i && (i.ImageResource != 0 || i.ImageSource != null))
                line.Append(" image=").Append(i.ImageSource ?? NameOf("Drawable", i.ImageResource) ?? NameOf("Mipmap", i.ImageResource) ?? i.ImageResource.ToString());
            if (v is AdapterView a) line.Append(" (").Append(a.ChildCount).Append(" items)");
            if (v is Android.Webkit.WebView w && w.Url != null) line.Append(" url=").Append(w.Url);
            if (v.Visibility != ViewStates.Visible) line.Append(' ').Append(v.Visibility.ToString().ToLowerInvariant());
            if (!v.Enabled) line.Append(" disabled");
            bool anonymousGroup = id == null && line.Length == 0 && prefix == "" && v is ViewGroup;
            if (!anonymousGroup)
            {
                sb.Append(' ', depth * 2).Append(prefix).Append(v.GetType().Name);
                if (id != null) sb.Append(" #").Append(id);
                sb.Append(line).Append('\n');
            }
            if (v.Visibility == ViewStates.Gone || !(v is ViewGroup g))
                return;
            int n = 0;
            foreach (var child in g.Children.ToList())
                Describe(child, anonymousGroup ? depth : depth + 1, sb, v is AdapterView ? "[" + n++ + "] " : "");
        }

        /// <summary>Runs one host command line and returns what the device shows after it: the screen, then the
        /// toasts, outside intents and crashes since the last command.</summary>
        public static string Command(string line)
        {
            var parts = (line ?? "").Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            var cmd = parts.Length > 0 ? parts[0] : "";
            string error = null;
            try
            {
                switch (cmd)
                {
                    case "": case "screen": WaitIdle(); break;
                    case "click": Click(Rest(parts)); break;
                    case "longclick": LongClick(Rest(parts)); break;
                    case "type": TypeText(Arg(parts, 1), parts.Length > 2 ? parts[2] : ""); break;
                    case "item": Item(Arg(parts, 1), int.Parse(Arg(parts, 2))); break;
                    case "dialog": PressDialogButton(Rest(parts)); break;
                    case "back": Back(); break;
                    case "wait": Thread.Sleep(parts.Length > 1 ? int.Parse(parts[1]) : 0); WaitIdle(); break;
                    case "start": StartFromOutside(Arg(parts, 1)); break;
                    case "scan": ScanText = parts.Length > 1 ? Rest(parts) : null; ScanImage = null; break;
                    case "scanimage": ScanImage = parts.Length > 1 ? Rest(parts) : null; ScanText = null; break;
                    case "pick": PickedFile = parts.Length > 1 ? Rest(parts) : null; break;
                    case "camera": CameraFile = Rest(parts); error = ReturnFromOutside(Result.Ok) ? null : "no app waits for the camera"; WaitIdle(); break;
                    case "date": PickDate(DateTime.ParseExact(Arg(parts, 1), "yyyy-MM-dd", CultureInfo.InvariantCulture)); break;
                    case "time": PickTime(TimeSpan.ParseExact(Arg(parts, 1), @"h\:mm", CultureInfo.InvariantCulture)); break;
                    case "sign": Run(() => { foreach (var (a, x, y) in new[] { (MotionEventActions.Down, 10f, 40f), (MotionEventActions.Move, 60f, 10f), (MotionEventActions.Up, 110f, 30f) }) Shown(Arg(parts, 1)).DispatchTouch(new MotionEvent(a, x, y)); }); WaitIdle(); break;
                    case "fingerprint": FingerprintSensor = Arg(parts, 1) != "none"; FingerprintAccepted = parts[1] == "accept"; break;
                    case "nfc": NfcReader = true; NfcEnabled = Arg(parts, 1) == "on"; break;
                    case "nfctag": error = ReadNfcTag(Rest(parts)) ? null : "no app listens for an NFC tag"; break;
                    case "gps": Gps(double.Parse(Arg(parts, 1), CultureInfo.InvariantCulture), double.Parse(Arg(parts, 2), CultureInfo.InvariantCulture)); break;
                    case "push": Push(string.Join(" ", parts.Skip(1))); break;
                    case "notification": TapNotification(); break;
                    default: error = "commands: screen, click TARGET, longclick TARGET, type ID TEXT, item LIST POS, dialog BUTTON, back, wait [MS], start ACTIVITY, scan [TEXT], scanimage [FILE], pick [FILE], camera FILE, sign ID, date YYYY-MM-DD, time HH:MM, fingerprint accept|reject|none, nfc on|off, nfctag TEXT, gps LAT LON, push KEY=VALUE ..., notification, quit"; break;
                }
            }
            catch (Exception ex) when (!(ex is ThreadInterruptedException))
            {
                error = ex.GetType().Name + ": " + ex.Message;
            }
            var sb = new StringBuilder();
            if (error != null)
                sb.Append("error: ").Append(error).Append('\n');
            try
            {
                sb.Append(Describe());
            }
            catch (Exception ex)
            {
                sb.Append("error: the screen cannot be read: ").Append(ex.Message).Append('\n');
            }
            foreach (var t in TakeToasts())
                sb.Append("toast \"").Append(t).Append("\"\n");
            lock (Notifications)
                foreach (var n in Notifications.Where(n => !n.Shown))
                {
                    n.Shown = true;
                    sb.Append("notification ").Append(n).Append('\n');
                }
            foreach (var i in OutsideIntents.ToList())
                sb.Append("intent ").Append(i).Append('\n');
            OutsideIntents.Clear();
            foreach (var c in Crashes.ToList())
                sb.Append("crash ").Append(c.GetType().Name).Append(": ").Append(c.Message).Append('\n');
            Crashes.Clear();
            return sb.ToString();
        }

        static string Arg(string[] parts, int i) => parts.Length > i ? parts[i] : throw new ArgumentException("missing argument " + i);

        /// <summary>The rest of the line after the command: a target or text with spaces.</summary>
        static string Rest(string[] parts) => parts.Length > 1 ? string.Join(" ", parts.Skip(1)) : throw new ArgumentException("missing argument 1");
    }
}
