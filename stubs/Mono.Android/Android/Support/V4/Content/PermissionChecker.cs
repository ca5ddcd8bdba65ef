// Stand-in for Android.Support.V4.Content.PermissionChecker (Xamarin.Android.Support.Compat): named only by a
// `using static` of the app.
namespace Android.Support.V4.Content
{
    public sealed class PermissionChecker : Java.Lang.Object
    {
    }
}
