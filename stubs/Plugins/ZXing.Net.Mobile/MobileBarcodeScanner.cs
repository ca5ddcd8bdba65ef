// Stand-in for ZXing.Net.Mobile's scanner (ZXing.Mobile): a scan answers what the device's camera is given
// (Android.Device.ScanText, or Android.Device.ScanImage: a PNG file decoded by the real ZXing.Net); nothing given
// is a cancelled scan (null).
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace ZXing.Mobile
{
    public abstract class MobileBarcodeScannerBase
    {
        public abstract Task<Result> Scan();
    }

    public class MobileBarcodeScanner : MobileBarcodeScannerBase
    {
        public static void Initialize(Android.App.Application app)
        {
        }

        public override Task<Result> Scan()
        {
            if (Android.Device.ScanText != null)
                return Task.FromResult(new Result(Android.Device.ScanText, null, null, BarcodeFormat.QR_CODE));
            if (Android.Device.ScanImage == null)
                return Task.FromResult<Result>(null);
            var (rgba, width, height) = ReadPng(File.ReadAllBytes(Android.Device.ScanImage));
            var source = new RGBLuminanceSource(rgba, width, height, RGBLuminanceSource.BitmapFormat.RGBA32);
            return Task.FromResult(new BarcodeReaderGeneric { Options = { TryHarder = true } }.Decode(source));
        }

        /// <summary>The RGBA pixels of an 8-bit, non-interlaced PNG (gray, gray+alpha, RGB, RGBA or palette).</summary>
        static (byte[] Rgba, int Width, int Height) ReadPng(byte[] d)
        {
            int Be(int p) => d[p] << 24 | d[p + 1] << 16 | d[p + 2] << 8 | d[p + 3];
            int width = 0, height = 0, type = 0;
            byte[] palette = null;
            var idat = new MemoryStream();
            for (int p = 8; p + 8 <= d.Length;)
            {
                int len = Be(p);
                var name = System.Text.Encoding.ASCII.GetString(d, p + 4, 4);
                if (name == "IHDR")
                {
                    width = Be(p + 8);
                    height = Be(p + 12);
                    type = d[p + 17];
                    if (d[p + 16] != 8 || d[p + 20] != 0)
                        throw new NotSupportedException("only 8-bit non-interlaced PNG images are read");
                }
                else if (name == "PLTE")
                    palette = d.AsSpan(p + 8, len).ToArray();
                else if (name == "IDAT")
                    idat.Write(d, p + 8, len);
                p += 12 + len;
            }
            if (width == 0)
                throw new NotSupportedException("not a PNG image");
            int channels = type == 0 || type == 3 ? 1 : type == 4 ? 2 : type == 2 ? 3 : 4, stride = width * channels;
            idat.Position = 0;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionMode.Decompress))
                z.CopyTo(raw);
            var data = raw.ToArray();
            var prev = new byte[stride];
            var rgba = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                int filter = data[y * (stride + 1)];
                var line = data.AsSpan(y * (stride + 1) + 1, stride).ToArray();
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? line[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                    int pa = Math.Abs(b - c), pb = Math.Abs(a - c), pc = Math.Abs(a + b - 2 * c);
                    line[i] += (byte)(filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2 : filter == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : 0);
                }
                for (int x = 0; x < width; x++)
                {
                    var o = (y * width + x) * 4;
                    var s = x * channels;
                    if (type == 3)
                        Array.Copy(palette, line[s] * 3, rgba, o, 3);
                    else if (channels <= 2)
                        rgba[o] = rgba[o + 1] = rgba[o + 2] = line[s];
                    else
                        Array.Copy(line, s, rgba, o, 3);
                    rgba[o + 3] = channels == 2 ? line[s + 1] : channels == 4 ? line[s + 3] : (byte)255;
                }
                prev = line;
            }
            return (rgba, width, height);
        }
    }
}
