// Stand-in for Android.Content.Intent, IntentFilter, BroadcastReceiver and ActivityFlags (Mono.Android): a target
// activity/service type or an action with data, and extras kept as .NET values; a Bundle of strings.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Java.Lang;
using Uri = Android.Net.Uri;

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        public const string ActionEdit = "android.intent.action.EDIT";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
        public const string ActionOpenDocumentTree = "android.intent.action.OPEN_DOCUMENT_TREE";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraMimeTypes = "android.intent.extra.MIME_TYPES";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraUser = "android.intent.extra.USER";

        internal readonly Dictionary<string, object> Extras = new Dictionary<string, object>();
        internal readonly List<string> Categories = new List<string>();

        public Intent()
        {
        }

        /// <summary>
        /// packageContext is not read here, where Android takes the component's package from it.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>The activity/service/receiver class this intent names (explicit intent).</summary>
        internal Type ComponentType { get; set; }
        public virtual string Action { get; private set; }
        public virtual Uri Data { get; private set; }
        public string Type { get; private set; }
        public string Package { get; private set; }
        public ActivityFlags Flags { get; private set; }

        /// <summary>
        /// Returns the target itself, where Android wraps it in a new ACTION_CHOOSER intent that
        /// carries the target and the title as extras.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title)
        {
            return target;
        }

        public virtual Intent SetAction(string action) { Action = action; return this; }
        /// <summary>
        /// Data and type are kept apart here, whereas Android's setData clears any type set before
        /// and its setType clears the data.
        /// </summary>
        public virtual Intent SetData(Uri data) { Data = data; return this; }
        public virtual Intent SetType(string type) { Type = type; return this; }
        public virtual Intent SetDataAndType(Uri data, string type) { Data = data; Type = type; return this; }
        public virtual Intent SetPackage(string packageName) { Package = packageName; return this; }
        public virtual Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public virtual Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public virtual Intent AddCategory(string category) { Categories.Add(category); return this; }

        /// <summary>
        /// packageName is ignored here, where Android keeps it in the intent's component name.
        /// </summary>
        public virtual Intent SetClassName(string packageName, string className)
        {
            ComponentType = Device.FindAppType(className);
            return this;
        }

        Intent Put(string name, object value)
        {
            Extras[name] = value;
            return this;
        }

        public virtual Intent PutExtra(string name, bool value) => Put(name, value);
        public virtual Intent PutExtra(string name, bool[] value) => Put(name, value);
        public virtual Intent PutExtra(string name, Bundle value) => Put(name, value);
        public virtual Intent PutExtra(string name, byte[] value) => Put(name, value);
        public virtual Intent PutExtra(string name, int value) => Put(name, value);
        public virtual Intent PutExtra(string name, int[] value) => Put(name, value);
        public virtual Intent PutExtra(string name, IParcelable value) => Put(name, value);
        public virtual Intent PutExtra(string name, long value) => Put(name, value);
        public virtual Intent PutExtra(string name, string value) => Put(name, value);
        public virtual Intent PutExtra(string name, string[] value) => Put(name, value);
        public virtual Intent PutIntegerArrayListExtra(string name, IList<Integer> value) => Put(name, value?.ToList());
        public virtual Intent PutStringArrayListExtra(string name, IList<string> value) => Put(name, value?.ToList());

        public virtual Intent PutExtras(Intent src)
        {
            foreach (var e in src.Extras)
                Extras[e.Key] = e.Value;
            return this;
        }

        public virtual bool HasExtra(string name) => Extras.ContainsKey(name);

        T Get<T>(string name, T defaultValue)
        {
            return Extras.TryGetValue(name, out var v) && v is T t ? t : defaultValue;
        }

        public virtual bool GetBooleanExtra(string name, bool defaultValue) => Get(name, defaultValue);
        public virtual int GetIntExtra(string name, int defaultValue) => Get(name, defaultValue);
        /// <summary>
        /// An extra stored as int is widened to long here, whereas Android's getLongExtra gives
        /// defaultValue for it.
        /// </summary>
        public virtual long GetLongExtra(string name, long defaultValue) => Extras.TryGetValue(name, out var v) && (v is long || v is int) ? Convert.ToInt64(v) : defaultValue;
        public virtual string GetStringExtra(string name) => Get<string>(name, null);
        public virtual string[] GetStringArrayExtra(string name) => Get<string[]>(name, null);
        public virtual bool[] GetBooleanArrayExtra(string name) => Get<bool[]>(name, null);
        public virtual byte[] GetByteArrayExtra(string name) => Get<byte[]>(name, null);
        public virtual int[] GetIntArrayExtra(string name) => Get<int[]>(name, null);
        public virtual IList<Integer> GetIntegerArrayListExtra(string name) => Get<List<Integer>>(name, null);
        public virtual IList<string> GetStringArrayListExtra(string name) => Get<List<string>>(name, null);
        public virtual Java.Lang.Object GetParcelableExtra(string name) => Get<Java.Lang.Object>(name, null);
        public virtual Bundle GetBundleExtra(string name) => Get<Bundle>(name, null);

        /// <summary>
        /// Joins the action, class name, data, type and extras with spaces, unlike Android's
        /// "Intent { act=... }" form.
        /// </summary>
        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null) parts.Add(Action);
            if (ComponentType != null) parts.Add(ComponentType.Name);
            if (Data != null) parts.Add(Data.ToString());
            if (Type != null) parts.Add(Type);
            parts.AddRange(Extras.Select(e => e.Key + "=" + (e.Value is System.Collections.IEnumerable en && !(e.Value is string) ? "[" + string.Join(",", en.Cast<object>()) + "]" : e.Value)));
            return string.Join(" ", parts);
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        internal readonly List<string> Actions = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            Actions.Add(action);
        }

        public void AddAction(string action)
        {
            Actions.Add(action);
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1,
        GrantWriteUriPermission = 2,
        NewDocument = 524288,
        ClearTop = 67108864,
        NewTask = 268435456
    }

    public class ActivityNotFoundException : System.Exception
    {
    }
}

namespace Android.OS
{
    public interface IParcelable
    {
    }

    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        /// <summary>
        /// Holds only strings, where Android's Bundle takes many value types.
        /// </summary>
        readonly Dictionary<string, string> _strings = new Dictionary<string, string>();

        public void PutString(string key, string value) => _strings[key] = value;
        public string GetString(string key) => _strings.TryGetValue(key, out var v) ? v : null;
    }
}
