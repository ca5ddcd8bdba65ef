// Stand-in for Android.Content.PM.PackageInfoFlags (Mono.Android).
namespace Android.Content.PM
{
    [System.Flags]
    public enum PackageInfoFlags
    {
        MatchDefaultOnly = 65536
    }
}
