// Stand-in for Android.Net.Uri (Mono.Android): an immutable URI string; file: Uris name paths on the device.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string _uri;

        Uri(string uri)
        {
            _uri = uri;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public static Uri FromFile(Java.IO.File file)
        {
            return new Uri("file://" + string.Join("/", file.AbsolutePath.Split('/').Select(System.Uri.EscapeDataString)));
        }

        /// <summary>The decoded path: after scheme://authority, before ?query or #fragment.</summary>
        public string Path
        {
            get
            {
                var p = _uri;
                // Text without "://", as in mailto:a@b, becomes the whole path here, while Android
                // gives null for such opaque URIs.
                var i = p.IndexOf("://", StringComparison.Ordinal);
                if (i >= 0)
                {
                    p = p.Substring(i + 3);
                    var slash = p.IndexOf('/');
                    p = slash >= 0 ? p.Substring(slash) : "";
                }
                var q = p.IndexOfAny(new[] { '?', '#' });
                return System.Uri.UnescapeDataString(q >= 0 ? p.Substring(0, q) : p);
            }
        }

        /// <summary>The device path a file: Uri or a FileProvider content: Uri (content://AUTHORITY/root/PATH) names.</summary>
        internal string LocalPath => _uri.StartsWith("content:", StringComparison.Ordinal) && Path.StartsWith("/root/", StringComparison.Ordinal) ? Path.Substring(5) : Path;

        public IList<string> PathSegments => Path.Split('/', StringSplitOptions.RemoveEmptyEntries);

        public Builder BuildUpon()
        {
            return new Builder(_uri);
        }

        public override string ToString()
        {
            return _uri;
        }

        public sealed class Builder
        {
            string _uri;

            internal Builder(string uri)
            {
                _uri = uri;
            }

            public Builder AppendPath(string newSegment)
            {
                // The segment lands after any ?query or #fragment too, where Android adds it to
                // the path.
                _uri = _uri.TrimEnd('/') + "/" + System.Uri.EscapeDataString(newSegment);
                return this;
            }

            public Uri Build()
            {
                return new Uri(_uri);
            }
        }
    }
}
