// Stand-in for Android.Content.PM.PackageManager (Mono.Android): the installed app's version and label, read
// from its manifest (Properties/AndroidManifest.xml beside the app's Assets/, Android.Device.AssetsDir).
using System.IO;
using System.Xml.Linq;

namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";

        static XElement Manifest()
        {
            var path = Device.AssetsDir == null ? null : Path.Combine(Device.AssetsDir, "..", "Properties", "AndroidManifest.xml");
            return path != null && File.Exists(path) ? XDocument.Load(path).Root : null;
        }

        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            return new PackageInfo { PackageName = packageName, VersionName = (string)Manifest()?.Attribute(A + "versionName") ?? "1.0" };
        }

        public virtual ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags)
        {
            return new ApplicationInfo { PackageName = packageName, Label = (string)Manifest()?.Element("application")?.Attribute(A + "label") };
        }

        /// <summary>No other app is installed on the device: nothing handles an outside intent by name.</summary>
        public virtual System.Collections.Generic.IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            return new System.Collections.Generic.List<ResolveInfo>();
        }

        public string GetApplicationLabel(ApplicationInfo info)
        {
            return info.Label ?? info.PackageName;
        }
    }
}
