// Stand-in for Android.Graphics.Bitmap (Mono.Android): an image kept as its encoded bytes and its size (no pixels).
// A new bitmap is a blank PNG of its size; scaling, rotating and compressing keep the encoded bytes (no re-encoding);
// text drawn on it (Canvas.DrawText) is written into them as the image's text: PNG tEXt chunks, JPEG comments.
using System.IO;
using System.Linq;
using System.IO.Compression;

namespace Android.Graphics
{
    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(byte[] data, int width, int height)
        {
            Data = data;
            Width = width;
            Height = height;
        }

        internal byte[] Data { get; }

        internal readonly System.Collections.Generic.List<string> Texts = new System.Collections.Generic.List<string>();

        public int Width { get; set; }

        public int Height { get; set; }

        public int ByteCount => Width * Height * 4;

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(BlankPng(width, height), width, height);

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            var turned = m != null && m.QuarterTurned;
            return new Bitmap(source.Data, turned ? height : width, turned ? width : height);
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap(src.Data, dstWidth, dstHeight);

        public Bitmap Copy(Config config, bool isMutable) => new Bitmap(Data, Width, Height);

        /// <summary>Writes the kept encoded image (whatever the format and quality asked), with the text drawn on it
        /// after a PNG's header or a JPEG's start marker.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            bool png = Data.Length > 33 && Data[1] == 0x50, jpeg = Data.Length > 2 && Data[0] == 0xff && Data[1] == 0xd8;
            int at = Texts.Count == 0 ? Data.Length : png ? 33 : jpeg ? 2 : Data.Length;
            stream.Write(Data, 0, at);
            foreach (var text in Texts)
            {
                var bytes = System.Text.Encoding.UTF8.GetBytes(text);
                if (png)
                    Chunk(stream, "tEXt", System.Text.Encoding.ASCII.GetBytes("Comment\0").Concat(bytes).ToArray());
                else if (jpeg)
                    stream.Write(new byte[] { 0xff, 0xfe, (byte)((bytes.Length + 2) >> 8), (byte)(bytes.Length + 2) }.Concat(bytes).ToArray());
            }
            stream.Write(Data, at, Data.Length - at);
            return true;
        }

        public void Recycle() { }

        /// <summary>A fully transparent RGBA PNG of the given size.</summary>
        internal static byte[] BlankPng(int width, int height)
        {
            width = System.Math.Max(width, 1);
            height = System.Math.Max(height, 1);
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4e, 0x47, 13, 10, 26, 10 });
            var header = new byte[13];
            BigEndian(header, 0, width);
            BigEndian(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            Chunk(png, "IHDR", header);
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true))
                zs.Write(new byte[(width * 4 + 1) * height]);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void BigEndian(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var b = new byte[data.Length + 12];
            BigEndian(b, 0, data.Length);
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, b, 4);
            data.CopyTo(b, 8);
            uint crc = 0xffffffff;
            for (int i = 4; i < b.Length - 4; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++)
                    crc = (crc >> 1) ^ (0xedb88320 & (0 - (crc & 1)));
            }
            BigEndian(b, b.Length - 4, (int)~crc);
            s.Write(b, 0, b.Length);
        }

        public sealed class Config : Java.Lang.Object
        {
            public static Config Argb8888 { get; } = new Config();
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            public static CompressFormat Jpeg { get; } = new CompressFormat();
            public static CompressFormat Png { get; } = new CompressFormat();
        }
    }
}
