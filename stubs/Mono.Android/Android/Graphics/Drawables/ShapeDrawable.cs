// Stand-in for Android.Graphics.Drawables.ShapeDrawable (Mono.Android): a shape with its paint (no rendering).
namespace Android.Graphics.Drawables
{
    public class ShapeDrawable : Drawable
    {
        public Shapes.Shape Shape { get; set; }

        public Paint Paint { get; } = new Paint();

        public virtual void SetIntrinsicWidth(int width)
        {
            IntrinsicWidth = width;
        }

        public virtual void SetIntrinsicHeight(int height)
        {
            IntrinsicHeight = height;
        }
    }
}
