// Stand-in for Android.Media ExifInterface, Orientation and ThumbnailUtils (Mono.Android): the EXIF orientation
// read from a JPEG's APP1 segment; thumbnails keep the image's bytes at the asked size (no re-encoding).
using System.IO;
using Android.Graphics;
using Android.Provider;

namespace Android.Media
{
    public enum Orientation
    {
        Undefined = 0,
        Normal = 1,
        FlipHorizontal = 2,
        Rotate180 = 3,
        FlipVertical = 4,
        Transpose = 5,
        Rotate90 = 6,
        Transverse = 7,
        Rotate270 = 8
    }

    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";
        readonly int _orientation = -1;

        public ExifInterface(string filename)
        {
            var d = File.ReadAllBytes(filename);
            for (int i = 2; i + 4 < d.Length && d[0] == 0xff && d[1] == 0xd8 && d[i] == 0xff; i += 2 + (d[i + 2] << 8 | d[i + 3]))
            {
                if (d[i + 1] != 0xe1 || i + 18 >= d.Length || d[i + 4] != 'E' || d[i + 5] != 'x')
                    continue;
                int t = i + 10;
                bool le = d[t] == 'I';
                int U16(int p) => le ? d[p] | d[p + 1] << 8 : d[p] << 8 | d[p + 1];
                int U32(int p) => le ? U16(p) | U16(p + 2) << 16 : U16(p) << 16 | U16(p + 2);
                int ifd = t + U32(t + 4);
                for (int n = 0, count = U16(ifd); n < count && ifd + 14 + n * 12 <= d.Length; n++)
                    if (U16(ifd + 2 + n * 12) == 0x112)
                        _orientation = U16(ifd + 2 + n * 12 + 8);
                break;
            }
        }

        public virtual int GetAttributeInt(string tag, int defaultValue)
        {
            return tag == TagOrientation && _orientation >= 0 ? _orientation : defaultValue;
        }
    }

    public class ThumbnailUtils : Java.Lang.Object
    {
        /// <summary>No video decoding on the stand-in: no frame, as Android answers for a video it cannot read.</summary>
        public static Bitmap CreateVideoThumbnail(string filePath, ThumbnailKind kind) => null;

        public static Bitmap ExtractThumbnail(Bitmap source, int width, int height) => source == null ? null : Bitmap.CreateScaledBitmap(source, width, height, true);
    }
}
