// Stand-in for Android.Content.PM.ApplicationInfo (Mono.Android).
namespace Android.Content.PM
{
    public class ApplicationInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        internal string Label { get; set; }
    }
}
