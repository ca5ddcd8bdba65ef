// Stand-in: the in-process device of the Android stand-in (not an Android API).
// One folder holds everything the device keeps: files dirs, external storage, preferences, device id.
using System;
using System.IO;

namespace Android
{
    public static partial class Device
    {
        static string _root;

        /// <summary>The device folder; set by the host (or a test) before the app starts.</summary>
        public static string Root
        {
            get
            {
                if (_root == null)
                    Root = Path.Combine(Path.GetTempPath(), "briteria-device");
                return _root;
            }
            set
            {
                _root = Path.GetFullPath(value);
                Directory.CreateDirectory(_root);
            }
        }

        /// <summary>The folder whose files the app reads as its assets (the app's Assets/).</summary>
        public static string AssetsDir { get; set; }

        /// <summary>The app's Resources/ folder (layout/, values/ ...).</summary>
        public static string ResourcesDir { get; set; }

        /// <summary>The app's generated Resource class (nested Id, Layout, Drawable ... of const ints).</summary>
        public static Type ResourceClass { get; set; }

        /// <summary>The app's package name (from its manifest).</summary>
        public static string PackageName { get; set; } = "briteria.opera.industry"; // the manifest's package

        public static string Folder(params string[] parts)
        {
            var path = Path.Combine(Root, Path.Combine(parts));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
