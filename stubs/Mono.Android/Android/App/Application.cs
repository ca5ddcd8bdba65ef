// Stand-in for Android.App.Application (Mono.Android).
namespace Android.App
{
    public partial class Application : Android.Content.Context
    {
        /// <summary>The application context; the running application once the host created it.</summary>
        public static Android.Content.Context Context { get; set; }
    }
}
