// Stand-in for Xamarin.Essentials.Platform (Xamarin.Essentials, Android): nothing to hook on the device.
namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
        }
    }
}
