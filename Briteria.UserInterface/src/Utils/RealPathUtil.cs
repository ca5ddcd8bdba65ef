using Android.Content;

namespace Briteria.UserInterface.Utils
{
    // The file path behind a picked content Uri.
    public static class RealPathUtil
    {
        /// <summary>
        /// A null uri gives null. The context is not used.
        /// </summary>
        public static string GetRealPath(Context context, Android.Net.Uri uri)
        {
            return uri?.Path;
        }
    }
}
