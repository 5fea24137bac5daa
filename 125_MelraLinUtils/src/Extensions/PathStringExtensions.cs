using System;
using System.IO;
using System.Runtime.InteropServices;
using JetBrains.Annotations;

namespace MelraLin.Utils.Extensions
{
    public static class PathStringExtensions
    {
        /// <summary>
        /// True when both paths name the same folder once made absolute and stripped of trailing
        /// separators. Case is ignored on Windows and macOS, whose file systems ignore it, and
        /// counts on Linux.
        /// </summary>
        /// <exception cref="ArgumentNullException">path and/or otherPath are null</exception>
        /// <exception cref="NotImplementedException">System is not Windows, Linux, nor MacOs</exception>
        public static bool IsSameDirectoryPath([NotNull] this string path, [NotNull] string otherPath)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            if (otherPath == null) throw new ArgumentNullException(nameof(otherPath));
            return string.Equals(NormalizeDirectoryPath(path), NormalizeDirectoryPath(otherPath), PathComparison());
        }

        /// <summary>
        /// True when path lies in or below baseDirPath, or is that folder itself. Both are made
        /// absolute first; a folder whose name merely starts with the base name does not count.
        /// </summary>
        public static bool IsSubPathOf([NotNull] this string path, [NotNull] string baseDirPath)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            if (baseDirPath == null) throw new ArgumentNullException(nameof(baseDirPath));

            var normalizedPath = NormalizeDirectoryPath(path);
            var normalizedBase = NormalizeDirectoryPath(baseDirPath);
            var comparison = PathComparison();
            if (string.Equals(normalizedPath, normalizedBase, comparison)) return true;

            return normalizedPath.StartsWith(normalizedBase.WithEnding(Path.DirectorySeparatorChar.ToString(), comparison), comparison);
        }

        /// <summary>
        /// Returns str with ending appended, unless it already ends with it (under comparison).
        /// A null str gives ending.
        /// </summary>
        public static string WithEnding([CanBeNull] this string str, [NotNull] string ending, StringComparison comparison = StringComparison.Ordinal)
        {
            if (ending == null) throw new ArgumentNullException(nameof(ending));
            if (str == null) return ending;
            return str.EndsWith(ending, comparison) ? str : str + ending;
        }

        private static string NormalizeDirectoryPath(string path)
        {
            var full = Path.GetFullPath(path);
            var trimmed = full.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // A root such as "C:\" or "/" keeps its separator.
            return trimmed.Length == 0 || trimmed.EndsWith(":", StringComparison.Ordinal) ? full : trimmed;
        }

        private static StringComparison PathComparison()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                return StringComparison.OrdinalIgnoreCase;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                return StringComparison.Ordinal;
            throw new NotImplementedException("System is not Windows, Linux, nor MacOs");
        }
    }
}
