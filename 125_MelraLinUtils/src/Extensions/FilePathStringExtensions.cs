/*
 * Rewrites parts of a file path string through System.IO.Path: the extension, the whole file name,
 * or the name while keeping the old extension. The callback overloads read the current name, let
 * the caller derive a new one and pass it to the string overloads, which keep the directory part
 * and recombine it with the new name.
 */
using System;
using System.IO;

using JetBrains.Annotations;

namespace MelraLin.Utils.Extensions {
    public static class FilePathStringExtensions {
        public static string ChangeExtension([NotNull] this string filePath, [CanBeNull] string newExtension) {
            return Path.ChangeExtension(filePath, newExtension);
        }

        public static string ChangeFileName([NotNull] this string filePath, [NotNull] string newFileName) {
            string directory = Path.GetDirectoryName(filePath);
            // Path.GetDirectoryName yields null for a root path, so there is no directory to keep
            // and the call fails instead of building a path.
            if (directory == null) {
                throw new ArgumentException("Cannot resolve directory name from path.").AddVar(() => filePath);
            }

            return Path.Combine(directory, newFileName);
        }

        public static string ChangeFileName([NotNull] this string filePath, [NotNull] Func<string, string> getNewFileName) {
            if (getNewFileName == null) {
                throw new ArgumentNullException(nameof(getNewFileName));
            }

            // The callback receives the name with its extension, while the NoExt variant below
            // passes it without.
            string fileName = Path.GetFileName(filePath);
            string newFileName = getNewFileName.Invoke(fileName);
            return filePath.ChangeFileName(newFileName);
        }

        public static string ChangeFileNameNoExt([NotNull] this string filePath, [NotNull] string newFileNameWithoutExtension) {
            string directory = Path.GetDirectoryName(filePath);
            if (directory == null) {
                throw new ArgumentException("Cannot resolve directory name from path.").AddVar(() => filePath);
            }

            // GetExtension keeps the leading dot, so a path ending in a.txt given "b" ends in
            // b.txt.
            string ext = Path.GetExtension(filePath);
            return Path.Combine(directory, newFileNameWithoutExtension + ext);
        }

        public static string ChangeFileNameNoExt([NotNull] this string filePath, [NotNull] Func<string, string> getNewFileNameWithoutExtension) {
            string fileName = Path.GetFileNameWithoutExtension(filePath);
            string newFileName = getNewFileNameWithoutExtension.Invoke(fileName);
            return filePath.ChangeFileNameNoExt(newFileName);
        }
    }
}
