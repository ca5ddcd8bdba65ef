// Stand-in for Android.Content.PM ResolveInfo, ActivityInfo and PackageItemInfo (Mono.Android): an app that can
// handle an intent. The only other app installed is the camera (PackageManager.QueryIntentActivities).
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
