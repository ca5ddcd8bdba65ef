// Stand-in for Android.Content.PM.PackageManager (Mono.Android): the installed app's version and label, read
// from its manifest (Properties/AndroidManifest.xml beside the app's Assets/, Android.Device.AssetsDir) with the
// activities it exports, and the one other app installed, the camera (its captures are answered by the host,
// Android.Device.CameraFile).
using System.IO;
using System.Linq;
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

        /// <summary>Whether the manifest marks the activity exported (other apps may start it).</summary>
        internal static bool IsExported(string activity)
        {
            var a = Manifest()?.Element("application")?.Elements("activity").FirstOrDefault(e => (string)e.Attribute(A + "name") == activity);
            return (string)a?.Attribute(A + "exported") == "true";
        }

        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            return new PackageInfo { PackageName = packageName, VersionName = (string)Manifest()?.Attribute(A + "versionName") ?? "1.0" };
        }

        public virtual ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags)
        {
            return new ApplicationInfo { PackageName = packageName, Label = (string)Manifest()?.Element("application")?.Attribute(A + "label") };
        }

        /// <summary>The only other app on the device is its camera: it handles the image and video capture actions.</summary>
        public virtual System.Collections.Generic.IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            var apps = new System.Collections.Generic.List<ResolveInfo>();
            if (intent.Action == Android.Provider.MediaStore.ActionImageCapture || intent.Action == Android.Provider.MediaStore.ActionVideoCapture)
                apps.Add(new ResolveInfo { ActivityInfo = new ActivityInfo { PackageName = "com.android.camera", Name = "com.android.camera.Camera" } });
            return apps;
        }

        public string GetApplicationLabel(ApplicationInfo info)
        {
            return info.Label ?? info.PackageName;
        }
    }
}
