using System.Linq;

namespace MelraLin.Utils
{
    /// <summary>
    /// Makes names and paths safe for the Windows file system, on every platform alike, so that
    /// folders written here match the ones the program writes on Windows.
    /// </summary>
    public static class PathHelper
    {
        private static readonly char[] InvalidPathChars =
            new[] { '"', '<', '>', '|' }.Concat(Enumerable.Range(0, 32).Select(c => (char)c)).ToArray();

        private static readonly char[] InvalidFileNameChars =
            InvalidPathChars.Concat(new[] { ':', '*', '?', '\\', '/' }).ToArray();

        /// <summary>
        /// Replaces each character that no path may hold; separators and a drive's colon stay.
        /// </summary>
        public static string SanitizePath(string path, string replacement = "")
        {
            var sanitized = Replace(path, InvalidPathChars, replacement);
            var driveLength = sanitized.Length > 1 && sanitized[1] == ':' ? 2 : 0;
            return sanitized.Substring(0, driveLength) + Replace(sanitized.Substring(driveLength), new[] { ':', '*', '?' }, replacement);
        }

        /// <summary>
        /// Replaces each character that no file name may hold, separators included.
        /// </summary>
        public static string SanitizeFileName(string fileName, string replacement = "")
        {
            return Replace(fileName, InvalidFileNameChars, replacement);
        }

        public static string SanitizeFileName(string fileName, char replacement)
        {
            return SanitizeFileName(fileName, replacement.ToString());
        }

        private static string Replace(string text, char[] invalid, string replacement)
        {
            return string.Concat(text.Select(c => invalid.Contains(c) ? replacement : c.ToString()));
        }
    }
}
