// Stand-in for AndroidX.VectorDrawable.Graphics.Drawable.VectorDrawableCompat (Xamarin.AndroidX.VectorDrawable):
// a vector drawable resource by id (no rendering).
namespace AndroidX.VectorDrawable.Graphics.Drawable
{
    public class VectorDrawableCompat : Android.Graphics.Drawables.Drawable
    {
        public int ResId { get; private set; }

        public static VectorDrawableCompat Create(Android.Content.Res.Resources res, int resId, Android.Content.Res.Resources.Theme theme)
        {
            return new VectorDrawableCompat { ResId = resId };
        }
    }
}
