/*
 * Builds a file name by joining the pieces between invalid characters with underscores.
 */
using System.IO;

namespace Briteria.Common {
    public static class FileSystemHelper {
        public static string CoerceValidFileName(string filename) {
            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();

            // For example, "a//b." gives "a_b": empty pieces are dropped and trailing dots are
            // trimmed.
            return string.Join("_", filename.Split(invalidFileNameChars, System.StringSplitOptions.RemoveEmptyEntries)).TrimEnd('.');
        }
    }
}
