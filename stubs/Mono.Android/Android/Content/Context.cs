// Stand-in for Android.Content.Context (Mono.Android). Partial: each area of the device adds its members
// in its own file (Context.Storage.cs, Context.Ui.cs, ...).
namespace Android.Content
{
    public abstract partial class Context : Java.Lang.Object
    {
    }
}
