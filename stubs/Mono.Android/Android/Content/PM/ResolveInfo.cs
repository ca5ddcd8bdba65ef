// Stand-in for Android.Content.PM ResolveInfo, ActivityInfo and PackageItemInfo (Mono.Android): an app that can
// handle an intent. The device has no other apps installed, so none is ever listed.
namespace Android.Content.PM
{
    public class PackageItemInfo : Java.Lang.Object
    {
        public string Name { get; set; }
        public string PackageName { get; set; }
    }

    public class ActivityInfo : PackageItemInfo
    {
    }

    public class ResolveInfo : Java.Lang.Object
    {
        public ActivityInfo ActivityInfo { get; set; }
    }
}
