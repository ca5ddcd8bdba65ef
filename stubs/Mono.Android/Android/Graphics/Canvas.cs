// Stand-in for Android.Graphics.Canvas (Mono.Android): drawing onto a bitmap; no rendering, the bitmap's pixels stay as
// they are; text drawn is kept on the bitmap and written with it as the image's text (Bitmap.Compress).
namespace Android.Graphics
{
    public class Canvas : Java.Lang.Object
    {
        public Canvas(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        internal Bitmap Bitmap { get; }

        public virtual void DrawCircle(float cx, float cy, float radius, Paint paint) { }

        public virtual void DrawText(string text, float x, float y, Paint paint) => Bitmap.Texts.Add(text);
    }
}
