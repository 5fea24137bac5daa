/*
 * File helpers on FileInfo: an existence check, a move that attaches src and dst to any failure,
 * drive and version lookups, and turning an absolute path into one relative to a directory.
 * MoveToWithData calls AssertExists first. Both RelativeToDir overloads end in the string version,
 * which relies on IsSubPathOf and WithEnding.
 */
using MelraLin.Utils.Extensions;
using System;
using System.Diagnostics;
using System.IO;
using JetBrains.Annotations;

namespace MelraLin.Utils.NetFx.Extensions
{
    public static class FileInfoExtensions
    {
        /// <summary>
        /// Renames or moves the file.
        /// </summary>
        /// <param name="src">File to rename or move.</param>
        /// <param name="dst">Destination file.</param>
        /// <exception cref="FileNotFoundException">File at 'src' has not been found.</exception>
        /// <exception cref="ArgumentException">
        /// Refer to <see cref="FileInfo.MoveTo(string)"/> exceptions to find out why
        /// and when <see cref="ArgumentException"/> can be thrown.
        /// </exception>
        /// <exception cref="IOException">File can't be moved.</exception>
        /// <seealso cref="!:http://msdn.microsoft.com/en-us/library/ms143368.aspx"/>
        public static void MoveToWithData(this FileInfo src, FileInfo dst)
        {
            if (src == null)
            {
                throw new ArgumentNullException(nameof(src));
            }

            if (dst == null)
            {
                throw new ArgumentNullException(nameof(dst));
            }

            // Checking first means a missing source surfaces as a FileNotFoundException carrying
            // the file, rather than whatever MoveTo would raise.
            src.AssertExists();

            try
            {
                src.MoveTo(dst.FullName);
            }
            catch (Exception ex)
            {
                // Every exception from MoveTo, of any type, leaves through here, with both
                // FileInfo arguments passed to AddVar before it is thrown.
                throw ex.AddVar(() => src)
                        .AddVar(() => dst);
            }
        }

        public static void AssertExists(this System.IO.FileInfo file)
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }

            // FileInfo.Exists reflects the file system as of the object's first status read or its
            // last Refresh, so a long-lived instance can give a stale answer.
            if (!file.Exists)
            {
                throw new FileNotFoundException("File not found", file.FullName)
                    .AddVar(() => file);
            }
        }

        public static System.IO.DriveInfo GetDriveInfo(this System.IO.FileInfo file)
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }

            return new DriveInfo(file.Directory.Root.FullName);
        }

        public static FileVersionInfo GetVersionInfo(this System.IO.FileInfo file)
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }

            return FileVersionInfo.GetVersionInfo(file.FullName);
        }

        public static bool IsNullOrDoesNotExist(this System.IO.FileInfo file)
        {
            // File.Exists queries the disk on each call, unlike the cached FileInfo.Exists that
            // AssertExists uses.
            return file == null || !File.Exists(file.FullName);
        }

        [PublicAPI]
        public static string NameWithoutExtension(this System.IO.FileInfo file)
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }

            // Only the last extension is removed: "report.tar.gz" gives "report.tar".
            return Path.GetFileNameWithoutExtension(file.Name);
        }

        public static string RelativeToDir(this string path, DirectoryInfo dir)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            if (dir == null)
            {
                throw new ArgumentNullException(nameof(dir));
            }

            if (!Path.IsPathRooted(path))
            {
                throw new ArgumentException("Must be absolute path.", nameof(path))
                {
                    Data = { [(object)"value"] = path }
                };
            }

            // IsSubPathOf normalizes both sides first, so this check accepts forward slashes, ".."
            // segments and differing case.
            if (!path.IsSubPathOf(dir.FullName))
            {
                throw new ArgumentException("Path must be relative to directory.")
                {
                    Data =
                    {
                        ["file"] = path,
                        ["dir"] = dir
                    }
                };
            }

            // Example: path C:\Data\sub\f.txt and dir C:\Data give the prefix C:\Data\ and the
            // result sub\f.txt. If the raw path does not begin with that prefix as text, for
            // instance when it equals the directory itself, it is returned unchanged.
            var prefix = dir.FullName.WithEnding("\\", StringComparison.OrdinalIgnoreCase);
            return path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? path.Substring(prefix.Length) : path;
        }

        public static string RelativeToDir(this System.IO.FileInfo file, DirectoryInfo dir)
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }

            if (dir == null)
            {
                throw new ArgumentNullException(nameof(dir));
            }

            // FullName is absolute even for a FileInfo built from a relative path.
            return RelativeToDir(file.FullName, dir);
        }
    }
}
