// Stand-in for Android.Graphics.Canvas (Mono.Android): drawing onto a bitmap; no rendering, the bitmap stays as it is.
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

        public virtual void DrawText(string text, float x, float y, Paint paint) { }
    }
}
