// Stand-in for Android.Graphics.Drawables.Shapes.Shape (Mono.Android).
namespace Android.Graphics.Drawables.Shapes
{
    public abstract class Shape : Java.Lang.Object
    {
    }
}
