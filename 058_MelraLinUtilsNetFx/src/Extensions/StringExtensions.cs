/*
 * String helpers: a Guid derived from a string's SHA-1 hash, and three path comparisons that treat
 * '/' and '\' alike and ignore case.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using MelraLin.Utils.Extensions;
using JetBrains.Annotations;

namespace MelraLin.Utils.NetFx.Extensions
{
    public static class StringExtensions
    {
        public static Guid ToGuidHash(this string str)
        {
            var data = Encoding.UTF8.GetBytes(str);
            var hash = new SHA1CryptoServiceProvider().ComputeHash(data);

            // SHA-1 yields 20 bytes and a Guid needs 16, so the last four are dropped. Equal
            // strings always map to the same Guid.
            Array.Resize(ref hash, 16);

            return new Guid(hash);
        }

        public static bool IsSubPathOf(this string path, string baseDirPath)
        {
            // The trailing separator is added before GetFullPath so that C:\ab is not taken as
            // inside C:\a, since "C:\ab\" does not start with "C:\a\".
            var normalizedPath = Path.GetFullPath(path.Replace('/', '\\').WithEnding("\\", StringComparison.OrdinalIgnoreCase));
            var normalizedBaseDirPath = Path.GetFullPath(baseDirPath.Replace('/', '\\').WithEnding("\\", StringComparison.OrdinalIgnoreCase));

            return normalizedPath.StartsWith(normalizedBaseDirPath, StringComparison.OrdinalIgnoreCase);
        }

        [PublicAPI]
        public static bool IsSameDirectoryPath(this string path, string otherPath)
        {
            // The comparison is purely textual, with no GetFullPath. "C:/x/" matches "c:\X", but
            // relative and absolute forms of the same directory do not.
            var normalizedPath = path.Replace('/', '\\').TrimEnd('\\');
            var normalizedOtherPath = otherPath.Replace('/', '\\').TrimEnd('\\');

            return normalizedPath.Equals(normalizedOtherPath, StringComparison.OrdinalIgnoreCase);
        }

        [PublicAPI]
        public static bool IsSameFilePath(this string path, string otherPath)
        {
            var normalizedPath = path.Replace('/', '\\');
            var normalizedOtherPath = otherPath.Replace('/', '\\');

            return normalizedPath.Equals(normalizedOtherPath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
