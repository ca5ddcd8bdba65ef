// Stand-in for Android.Content.Context (Mono.Android): its resources and theme (one set for the app).
using Android.Content.Res;

namespace Android.Content
{
    public abstract partial class Context
    {
        static readonly Resources _resources = new Resources();
        static readonly Resources.Theme _theme = new Resources.Theme();

        public virtual Resources Resources => _resources;

        /// <summary>
        /// Every context returns this one theme, whereas on Android each activity has its own.
        /// </summary>
        public virtual Resources.Theme Theme => _theme;
    }
}
