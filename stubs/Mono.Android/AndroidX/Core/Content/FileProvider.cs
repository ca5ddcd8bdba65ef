// Stand-in for AndroidX.Core.Content FileProvider and the storage side of ContextCompat (Xamarin.AndroidX.Core):
// content: Uris for the app's files (content://AUTHORITY/root/PATH, read back by the ContentResolver) and the
// external files dirs (the device has no removable card: one dir).
namespace AndroidX.Core.Content
{
    public class FileProvider : Java.Lang.Object
    {
        public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file)
        {
            return Android.Net.Uri.Parse("content://" + authority + "/root" + Android.Net.Uri.FromFile(file).ToString().Substring("file://".Length));
        }
    }

    public partial class ContextCompat
    {
        public static Java.IO.File[] GetExternalFilesDirs(Android.Content.Context context, string type)
        {
            return new[] { context.GetExternalFilesDir(type) };
        }
    }
}
