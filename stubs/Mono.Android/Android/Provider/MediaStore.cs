// Stand-in for Android.Provider.MediaStore (Mono.Android): the camera intent actions, the file-path column and
// images read through the ContentResolver.
namespace Android.Provider
{
    public enum ThumbnailKind
    {
        MiniKind = 1,
        FullScreenKind = 2,
        MicroKind = 3
    }

    public sealed class MediaStore : Java.Lang.Object
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ActionVideoCapture = "android.media.action.VIDEO_CAPTURE";
        public const string ExtraOutput = "output";

        public abstract class MediaColumns : Java.Lang.Object
        {
            public const string Data = "_data";
        }

        public sealed class Images : Java.Lang.Object
        {
            public sealed class Media : Java.Lang.Object
            {
                public static Android.Graphics.Bitmap GetBitmap(Android.Content.ContentResolver cr, Android.Net.Uri url)
                {
                    using (var stream = cr.OpenInputStream(url))
                        return Android.Graphics.BitmapFactory.DecodeStream(stream, null, null);
                }

                public class InterfaceConsts : Java.Lang.Object
                {
                    public const string Data = "_data";
                }
            }
        }
    }
}
