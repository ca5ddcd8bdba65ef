// Stand-in for Android.Graphics.Drawables.Drawable (Mono.Android): no rendering; sizes kept as values.
namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        public virtual int IntrinsicWidth { get; protected set; } = -1;

        public virtual int IntrinsicHeight { get; protected set; } = -1;

        public virtual void Draw(Canvas canvas) { }

        public virtual void SetColorFilter(Color color, PorterDuff.Mode mode) { }
    }
}
