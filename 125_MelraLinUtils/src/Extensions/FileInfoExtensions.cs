using MelraLin.Utils.IO;
using JetBrains.Annotations;
using System;
using System.Diagnostics;
using System.IO;
using System.Security;

namespace MelraLin.Utils.Extensions
{
	public static class FileInfoExtensions
	{
		/// <summary>
		/// Create does nothing for an existing folder. A null Directory is skipped.
		/// </summary>
		public static void EnsureFolderExistsForFilePath(this FileInfo filePath) =>
			filePath.Directory?.Create();

		/// <summary>
		/// Files of 16 bytes or fewer are read whole, longer ones from 16 bytes before the end. An
		/// empty file gives "".
		/// </summary>
		public static string GetLast16Bytes(this FileInfo file)
		{
			using StreamReader sr = new StreamReader(file.FullName);
			const int numBytesFromEnd = 16;
			const long seekPos = -numBytesFromEnd;
			if (sr.BaseStream.Length > numBytesFromEnd)
				sr.BaseStream.Seek(seekPos, SeekOrigin.End);
			while (sr.ReadToEnd() is var output && output.Length > 0)
				return output;
			return "";
		}

		/// <summary>
		/// In case a file is currently being written to, src will be moved and dst will be empty.
		/// </summary>
		/// <param name="src">Exists</param>
		/// <param name="dst">Doesn't exist</param>
		/// <exception cref="ArgumentNullException">src and/or dst are null</exception>
		/// <exception cref="FileNotFoundException">src doesn't exist</exception>
		/// <exception cref="UnauthorizedAccessException">path denied</exception>
		/// <exception cref="ArgumentException">invalid paths, e.g. string.empty or null</exception>
		/// <exception cref="NotSupportedException">paths specifies a volume letter</exception>
		/// <exception cref="IOException">the path already exists; -or- An attempt was made to move a directory to a different volume. -or- path contains a prefix that therefore refers to a path on another computer. -or- The physical device error.</exception>
		public static void MoveToWithData([NotNull] this FileInfo src, [NotNull] FileInfo dst)
		{
			if (src == null) throw new ArgumentNullException(nameof(src));
			if (dst == null) throw new ArgumentNullException(nameof(dst));
			// Checked first so a missing source raises FileNotFoundException with src attached,
			// rather than an error from MoveTo.
			src.AssertExists();
			try
			{
				// MoveTo without overwrite, so an existing dst raises IOException.
				src.MoveTo(dst.FullName);
			}
			catch (Exception exc)
			{
				// Both files are attached to the exception's data before it leaves this method.
				throw exc.AddData(src, nameof(src)).AddData(dst, nameof(dst));
			}
		}

		public static void DeleteIfExists(this FileInfo file)
		{
			if (file.Exists)
				file.Delete();
		}

		/// <exception cref="ArgumentNullException">file is null</exception>
		/// <exception cref="FileNotFoundException">file doesn't exist</exception>
		/// <exception cref="ArgumentNullException"><paramref name="file"/> is <see langword="null"/></exception>
		/// <exception cref="FileNotFoundException"><paramref name="file"/> doesn't exist</exception>
		public static void AssertExists([NotNull] this FileInfo file)
		{
			if (file == null) throw new ArgumentNullException(nameof(file));
			if (!file.Exists) throw new FileNotFoundException("File not found", file.FullName).AddData(file, nameof(file));
		}
	
		/// <exception cref="ArgumentNullException">file is null</exception>
		public static DriveInfo GetDriveInfo([NotNull] this FileInfo file)
		{
			if (file == null) throw new ArgumentNullException(nameof(file));
			// The null-forgiving operator only silences the compiler warning. A null Directory
			// would still throw NullReferenceException.
			return new DriveInfo(file.Directory!.Root.FullName);
		}
	
		/// <exception cref="ArgumentNullException">file is null</exception>
		/// <exception cref="FileNotFoundException">the file we're reading the info about doesn't exist</exception>
		/// <exception cref="FileLoadException">The file cannot be loaded. For example, the file exist, but it can be being written to at that time.</exception>
		/// <exception cref="SecurityException">The caller does not have read access to fileName</exception>
		public static FileVersionInfo GetVersionInfo([NotNull] this FileInfo file)
		{
			if (file == null) throw new ArgumentNullException(nameof(file));
			return FileVersionInfo.GetVersionInfo(file.FullName);
		}

		/// <summary>
		/// Uses File.Exists on the path rather than the cached Exists property, so the answer
		/// reflects the disk at call time.
		/// </summary>
		public static bool IsNullOrDoesNotExist([CanBeNull] this FileInfo file) =>
			file == null || !File.Exists(file.FullName);
	
		/// <exception cref="ArgumentNullException">if <paramref name="file"/> is <see langword="null"/></exception>
		public static string NameWithoutExtension([NotNull] this FileInfo file)
		{
			if (file == null) throw new ArgumentNullException(nameof(file));
			return Path.GetFileNameWithoutExtension(file.Name);
		}
	
		/// <exception cref="ArgumentNullException">path and/or dir are null</exception>
		/// <exception cref="ArgumentException">path is a relative path</exception>
		/// <exception cref="ArgumentException">path is not relative to dir</exception>
		public static string RelativeToDir([NotNull] this string path, [NotNull] DirectoryInfo dir)
		{
			if (path == null) throw new ArgumentNullException(nameof(path));
			if (dir == null) throw new ArgumentNullException(nameof(dir));
			// Only an absolute path can be compared with dir.FullName.
			if (!Path.IsPathRooted(path)) throw new ArgumentException("Must be absolute path.", nameof(path)) { Data = { ["value"] = path } };
			if (!path.IsSubPathOf(dir.FullName)) throw new ArgumentException("Path must be relative to directory.") { Data = { ["file"] = path, ["dir"] = dir } };
			// dir's path gets a trailing backslash before removal, so C:\a\b.txt under C:\a gives
			// b.txt with no leading separator.
			var prefix = dir.FullName.WithEnding(@"\", StringComparison.OrdinalIgnoreCase);
			return path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? path.Substring(prefix.Length) : path;
		}
	
		/// <inheritdoc cref="RelativeToDir(string, DirectoryInfo)" />
		public static string RelativeToDir([NotNull] this FileInfo file, [NotNull] DirectoryInfo dir)
		{
			if (file == null) throw new ArgumentNullException(nameof(file));
			if (dir == null) throw new ArgumentNullException(nameof(dir));
			return file.FullName.RelativeToDir(dir);
		}
	}
}
