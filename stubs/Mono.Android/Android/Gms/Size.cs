// Stand-in for Android.Gms.Common.Images.Size (Xamarin.GooglePlayServices.Basement): a width and a height.
namespace Android.Gms.Common.Images
{
    public sealed class Size : Java.Lang.Object
    {
        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }
}
