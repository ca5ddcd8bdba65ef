// Stand-in for Android.Content.ContentResolver (Mono.Android): file: and FileProvider content: Uris name files in
// the device folder; a query answers one row (the file's path and name); persisted folder grants are kept in the
// device folder (uri_permissions.txt).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Database;

namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object
    {
        static string GrantsFile => Path.Combine(Device.Root, "uri_permissions.txt");

        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            return File.OpenRead(uri.LocalPath);
        }

        /// <summary>
        /// Selection, its arguments and sort order are ignored, unlike Android's, which passes them
        /// to the provider; columns other than the data path and display name come back null.
        /// </summary>
        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var path = uri.LocalPath;
            if (!File.Exists(path))
                return null;
            var columns = projection ?? new[] { Android.Provider.MediaStore.MediaColumns.Data, "_display_name" };
            var row = columns.Select(c => c == Android.Provider.MediaStore.MediaColumns.Data ? path : c == "_display_name" ? Path.GetFileName(path) : null).ToArray();
            return new RowsCursor(columns, new List<string[]> { row });
        }

        public virtual IList<UriPermission> PersistedUriPermissions =>
            (File.Exists(GrantsFile) ? File.ReadAllLines(GrantsFile) : new string[0])
                .Select(l => l.Split('\t')).Select(p => new UriPermission(Android.Net.Uri.Parse(p[0]), p[1].Contains('r'), p[1].Contains('w'))).ToList();

        public virtual void TakePersistableUriPermission(Android.Net.Uri uri, ActivityFlags modeFlags)
        {
            var mode = ((modeFlags & ActivityFlags.GrantReadUriPermission) != 0 ? "r" : "") + ((modeFlags & ActivityFlags.GrantWriteUriPermission) != 0 ? "w" : "");
            var lines = (File.Exists(GrantsFile) ? File.ReadAllLines(GrantsFile) : new string[0]).Where(l => l.Split('\t')[0] != uri.ToString()).ToList();
            lines.Add(uri + "\t" + mode);
            File.WriteAllLines(GrantsFile, lines);
        }
    }
}
