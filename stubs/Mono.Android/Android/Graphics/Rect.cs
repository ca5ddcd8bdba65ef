// Stand-in for Android.Graphics.Rect (Mono.Android): only named as BitmapFactory.DecodeStream's padding argument.
namespace Android.Graphics
{
    public sealed class Rect : Java.Lang.Object
    {
    }
}
