// Stand-in for Grantland.Widget.AutofitHelper (AutoFitTextView): fitting text to its view is rendering; nothing to do.
namespace Grantland.Widget
{
    public class AutofitHelper : Java.Lang.Object
    {
        AutofitHelper(Android.Widget.TextView view)
        {
        }

        public static AutofitHelper Create(Android.Widget.TextView view) => new AutofitHelper(view);
    }
}
