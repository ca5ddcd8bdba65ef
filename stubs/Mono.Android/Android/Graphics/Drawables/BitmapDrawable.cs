// Stand-in for Android.Graphics.Drawables.BitmapDrawable (Mono.Android): a drawable showing a bitmap.
namespace Android.Graphics.Drawables
{
    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap)
        {
            Bitmap = bitmap;
            IntrinsicWidth = bitmap?.Width ?? -1;
            IntrinsicHeight = bitmap?.Height ?? -1;
        }

        /// <summary>
        /// Setting Bitmap later keeps the old intrinsic sizes, unlike Android, which recomputes
        /// them from the new bitmap.
        /// </summary>
        public Bitmap Bitmap { get; set; }
    }
}
