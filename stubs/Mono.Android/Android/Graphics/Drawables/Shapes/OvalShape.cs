// Stand-in for Android.Graphics.Drawables.Shapes.OvalShape (Mono.Android).
namespace Android.Graphics.Drawables.Shapes
{
    public class OvalShape : Shape
    {
    }
}
