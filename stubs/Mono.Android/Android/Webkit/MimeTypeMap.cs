// Stand-in for Android.Webkit MimeTypeMap and WebView (Mono.Android): MIME types by file extension
// (the types the app opens), the browser's user agent; a WebView keeps the URL it loads (nothing is fetched).
using System.Collections.Generic;

namespace Android.Webkit
{
    public class MimeTypeMap : Java.Lang.Object
    {
        /// <summary>
        /// Only these extensions are known, so any other extension gives null; Android's map covers
        /// far more types.
        /// </summary>
        static readonly Dictionary<string, string> Types = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
        {
            ["pdf"] = "application/pdf", ["doc"] = "application/msword", ["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ["xls"] = "application/vnd.ms-excel", ["xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            ["txt"] = "text/plain", ["xml"] = "text/xml", ["html"] = "text/html", ["zip"] = "application/zip",
            ["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg", ["png"] = "image/png", ["gif"] = "image/gif", ["bmp"] = "image/bmp",
            ["mp4"] = "video/mp4", ["3gp"] = "video/3gpp", ["avi"] = "video/avi", ["mp3"] = "audio/mpeg", ["wav"] = "audio/x-wav"
        };

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        public virtual string GetMimeTypeFromExtension(string extension)
        {
            return extension != null && Types.TryGetValue(extension, out var type) ? type : null;
        }
    }

    public class WebView : Android.Views.View
    {
        public WebView(Android.Content.Context context) : base(context)
        {
        }

        public virtual string Url { get; private set; }

        public virtual void LoadUrl(string url) => Url = url;

        public static string GetDefaultUserAgent(Android.Content.Context context)
        {
            return "Mozilla/5.0 (Linux; Android 11; " + Android.OS.Build.Model + ") AppleWebKit/537.36 (KHTML, like Gecko) Mobile Safari/537.36";
        }
    }
}
