using System;
using System.Linq;

namespace MelraLin.ObvaNex.Client.Extensions
{
    public static class UriExtensions
    {
        /// <summary>
        /// Appends the specified URI string to the existing uri.
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="paths"></param>
        /// <returns></returns>
        public static Uri Append(this Uri uri, params string[] paths)
        {
            string root = uri.ToString();

            return new Uri(paths.Aggregate<string, string>(root, JoinUrlParts), UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Returns the extension part of the File Name from the Path component of specified URL
        /// Example: will return ".mp4" for a URL with the path /video/recording.mp4?query=foo
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static string GetPathFileExtension(this Uri uri)
        {
            var fileName = GetPathFileName(uri);

            // The last dot counts, so "a.tar.gz" gives ".gz", and a name without a dot gives an
            // empty string.
            var dotIndex = fileName.LastIndexOf('.');
            if (dotIndex < 0)
            {
                return string.Empty;
            }

            return fileName.Substring(dotIndex);
        }

        /// <summary>
        /// Returns the File Name from the Path component of specified URL
        /// Example: will return "recording.mp4" for a URL with the path /video/recording.mp4?query=foo
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static string GetPathFileName(this Uri uri)
        {
            // A path ending in "/" yields an empty file name.
            return
                uri.GetComponents(UriComponents.Path, UriFormat.SafeUnescaped).Split(new[] {'/'}).LastOrDefault();
        }

        /// <summary>
        /// Joins two parts of a URL, trimming '/' between properly.
        /// If the right URL starts with a '?', then don't include '/'
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        private static string JoinUrlParts(string left, string right)
        {
            if (right.StartsWith("?", StringComparison.Ordinal))
            {
                return (left.TrimEnd('/') + right.TrimStart('/'));
            }

            return (left.TrimEnd('/') + '/' + right.TrimStart('/'));
        }
    }
}
