// Stand-in for Android.Content.Res.Resources (Mono.Android), its UI side: the app's resources by id, named
// through its generated Resource class (Android.Device), and the screen's display metrics. Partial: the
// storage side adds its members in its own file.
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Content.Res
{
    public partial class Resources : Java.Lang.Object
    {
        public virtual DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public virtual Drawable GetDrawable(int id) => new ResourceDrawable(id);
        public virtual string GetString(int id) => Device.ResourceString(id);
        public virtual string GetResourceEntryName(int resid) => Device.ResourceName(resid).Name;
        public virtual string GetResourceTypeName(int resid) => Device.ResourceName(resid).Type;
        public virtual string GetResourcePackageName(int resid) => Device.PackageName;

        public class Theme : Java.Lang.Object
        {
        }
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>A drawable resource of the app (no pixels).</summary>
    sealed class ResourceDrawable : Drawable
    {
        internal readonly int Id;

        public ResourceDrawable(int id)
        {
            Id = id;
        }
    }
}
