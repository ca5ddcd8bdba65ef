// Stand-in for Android.Content.Context (Mono.Android): the storage members, served from the device folder
// (Android.Device.Root). Virtual here, abstract on Android, so Application/Activity need not implement them.
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    public abstract partial class Context
    {
        static readonly PackageManager _packageManager = new PackageManager();
        static readonly AssetManager _assets = new AssetManager();
        static readonly ContentResolver _contentResolver = new ContentResolver();

        public virtual string PackageName => Device.PackageName;

        public virtual PackageManager PackageManager => _packageManager;

        public virtual AssetManager Assets => _assets;

        public virtual ContentResolver ContentResolver => _contentResolver;

        public virtual ApplicationInfo ApplicationInfo => PackageManager.GetApplicationInfo(PackageName, 0);

        /// <summary>Grants to other apps: the device has none, nothing to record.</summary>
        public virtual void GrantUriPermission(string toPackage, Android.Net.Uri uri, ActivityFlags modeFlags) { }

        /// <summary>/data/data/PACKAGE/files</summary>

        /// <summary>/storage/emulated/0/Android/data/PACKAGE/files[/type], created when missing.</summary>
        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            return new Java.IO.File(Device.Folder("external", "Android", "data", PackageName, "files", type ?? ""));
        }

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return Android.App.SharedPreferencesImpl.Get(System.IO.Path.Combine(Device.Folder("data", PackageName, "shared_prefs"), name + ".xml"));
        }
    }
}
