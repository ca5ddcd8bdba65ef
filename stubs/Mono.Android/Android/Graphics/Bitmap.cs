// Stand-in for Android.Graphics.Bitmap (Mono.Android): an image kept as its encoded bytes and its size (no pixels).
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

        public int Width { get; set; }

        public int Height { get; set; }
    }
}
