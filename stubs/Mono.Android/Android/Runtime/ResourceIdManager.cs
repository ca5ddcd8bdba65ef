// Stand-in for Android.Runtime.ResourceIdManager (Mono.Android): library resource ids need no update here.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
