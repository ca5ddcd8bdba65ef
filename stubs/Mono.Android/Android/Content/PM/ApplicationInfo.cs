// Stand-in for Android.Content.PM.ApplicationInfo (Mono.Android).
namespace Android.Content.PM
{
    public class ApplicationInfo : PackageItemInfo
    {
        /// <summary>
        /// Android's ApplicationInfo has no such property; there the label comes from LoadLabel or
        /// NonLocalizedLabel.
        /// </summary>
        internal string Label { get; set; }
    }
}
