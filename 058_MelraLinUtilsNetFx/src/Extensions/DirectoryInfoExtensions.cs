/*
 * Path helpers on DirectoryInfo: they build file and subdirectory paths below a directory, find
 * its drive, add up file sizes and compare directory paths. GetFileInfo reuses the checks in
 * GetFilePath. IsSameDirectoryPath passes both full names to the string comparison in
 * StringExtensions, so it follows those rules.
 */
using JetBrains.Annotations;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MelraLin.Utils.NetFx.Extensions
{
    public static class DirectoryInfoExtensions
    {
        public static string GetFilePath(this DirectoryInfo di, string relativeFilePath)
        {
            if (di == null)
            {
                throw new ArgumentNullException(nameof(di));
            }

            if (relativeFilePath == null)
            {
                throw new ArgumentNullException(nameof(relativeFilePath));
            }

            // Rooted input is rejected because Path.Combine would otherwise drop di and return the
            // second path alone. A leading backslash such as "\x" also counts as rooted.
            if (System.IO.Path.IsPathRooted(relativeFilePath))
            {
                throw new ArgumentException("Must be a relative path.", nameof(relativeFilePath))
                {
                    Data = { [(object)"value"] = relativeFilePath }
                };
            }

            return Path.Combine(di.FullName, relativeFilePath);
        }

        public static System.IO.FileInfo GetFileInfo(this System.IO.DirectoryInfo di, string relativeFilePath)
        {
            return new System.IO.FileInfo(GetFilePath(di, relativeFilePath));
        }

        [PublicAPI]
        public static System.IO.DirectoryInfo Subdir(this System.IO.DirectoryInfo di, params string[] subdirectoryNames)
        {
            // The full name goes first so Path.Combine joins everything in order: C:\a with "b"
            // and "c" gives C:\a\b\c. With no names, the same directory comes back.
            return new System.IO.DirectoryInfo(System.IO.Path.Combine(new[] { di.FullName }.Concat(subdirectoryNames).ToArray()));
        }

        public static System.IO.DriveInfo GetDrive(this System.IO.DirectoryInfo directory)
        {
            return new System.IO.DriveInfo(directory.Root.FullName);
        }

        [PublicAPI]
        public static Task<long> GetDirectorySize(this System.IO.DirectoryInfo d, bool recursive, CancellationToken ct = default(CancellationToken))
        {
            // This check runs before Task.Run, so a null throws to the caller directly instead of
            // faulting the returned task.
            if (d == null)
            {
                throw new ArgumentNullException(nameof(d));
            }

            return Task.Run(() =>
            {
                ct.ThrowIfCancellationRequested();

                // Files are enumerated lazily and their lengths are summed in parallel. The token
                // stops PLINQ mid-sum, and an empty directory yields 0.
                return d.EnumerateFiles("*.*", recursive ? System.IO.SearchOption.AllDirectories : System.IO.SearchOption.TopDirectoryOnly)
                        .AsParallel()
                        .WithCancellation(ct)
                        .Sum(fi => fi.Length);
            }, ct);
        }

        public static bool IsSameDirectoryPath(this System.IO.DirectoryInfo path, System.IO.DirectoryInfo otherPath)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            if (otherPath == null)
            {
                throw new ArgumentNullException(nameof(otherPath));
            }

            return path.FullName.IsSameDirectoryPath(otherPath.FullName);
        }
    }
}
