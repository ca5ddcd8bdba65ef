// Stand-in for Android.Graphics.BitmapFactory (Mono.Android): reads the size from a PNG or JPEG header and keeps
// the bytes; null for what is no image, as on Android. InSampleSize divides the size; InJustDecodeBounds returns null.
using System.IO;

namespace Android.Graphics
{
    public class BitmapFactory : Java.Lang.Object
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutHeight { get; set; }
            public int OutWidth { get; set; }
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            return DecodeByteArray(data, offset, length, null);
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
        {
            var bytes = new byte[length];
            System.Array.Copy(data, offset, bytes, 0, length);
            return Decode(bytes, opts);
        }

        public static Bitmap DecodeFile(string pathName)
        {
            return DecodeFile(pathName, null);
        }

        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            return File.Exists(pathName) ? Decode(File.ReadAllBytes(pathName), opts) : null;
        }

        public static Bitmap DecodeStream(Stream @is, Rect outPadding, Options opts)
        {
            var ms = new MemoryStream();
            @is.CopyTo(ms);
            return Decode(ms.ToArray(), opts);
        }

        /// <summary>Drawable resources are not kept by the stand-in: nothing to decode.</summary>
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id, Options opts)
        {
            return null;
        }

        static Bitmap Decode(byte[] d, Options opts)
        {
            int w = 0, h = 0;
            // Only PNG and JPEG headers are read, so other images that Android decodes, such as
            // GIF, WebP or BMP, give null here.
            if (d.Length > 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
                h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
            }
            else if (d.Length > 4 && d[0] == 0xff && d[1] == 0xd8)
            {
                for (int i = 2; i + 9 < d.Length && d[i] == 0xff; i += 2 + (d[i + 2] << 8 | d[i + 3]))
                {
                    var m = d[i + 1];
                    if (m >= 0xc0 && m <= 0xcf && m != 0xc4 && m != 0xc8 && m != 0xcc)
                    {
                        h = d[i + 5] << 8 | d[i + 6];
                        w = d[i + 7] << 8 | d[i + 8];
                        break;
                    }
                }
            }
            if (w == 0 || h == 0)
                return null;
            // The sample divides the size exactly as given (3 turns 300 into 100), while Android's
            // decoder first rounds it down to a power of two.
            var sample = opts != null && opts.InSampleSize > 1 ? opts.InSampleSize : 1;
            if (opts != null)
            {
                opts.OutWidth = w / sample;
                opts.OutHeight = h / sample;
                if (opts.InJustDecodeBounds)
                    return null;
            }
            return new Bitmap(d, w / sample, h / sample);
        }
    }
}
