// Stand-in for Android.Content.ClipData (Mono.Android): named only by a `using static` of the app.
namespace Android.Content
{
    public class ClipData : Java.Lang.Object
    {
    }
}
