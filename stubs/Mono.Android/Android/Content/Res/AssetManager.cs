// Stand-in for Android.Content.Res.AssetManager (Mono.Android): the app's assets read from Android.Device.AssetsDir.
using System.IO;

namespace Android.Content.Res
{
    public sealed class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName)
        {
            // A missing asset throws System.IO.FileNotFoundException here, whereas Mono.Android
            // throws Java.IO.FileNotFoundException.
            return File.OpenRead(Path.Combine(Device.AssetsDir ?? "", fileName));
        }
    }
}
