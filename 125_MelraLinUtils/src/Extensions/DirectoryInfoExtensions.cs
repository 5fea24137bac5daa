/*
 * Extension methods on DirectoryInfo that create, empty, check and measure folders, and that build
 * file and subfolder paths under them. The path helpers combine the folder's FullName with the
 * parts they are given, and none of them touch the disk. GetFileInfo calls GetFilePath, so both
 * methods share the same null and rooted-path checks. GetDirectorySize runs on the thread pool and
 * adds up file lengths in parallel.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Utils.IO;
using JetBrains.Annotations;

namespace MelraLin.Utils.Extensions
{
	public static class DirectoryInfoExtensions
	{
		/// <summary>
		/// Returns true only when this call created the folder, and false if it already existed.
		/// </summary>
		public static bool CreateIfNotExists(this DirectoryInfo folder)
		{
			if (!folder.Exists)
			{
				folder.Create();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Deletes only the files directly in the folder; subfolders and the files inside them are
		/// left in place.
		/// </summary>
		public static void DeleteContents(this DirectoryInfo folder)
		{
			foreach (var file in folder.GetFiles())
				file.Delete();
		}

		public static void AssertExists(this DirectoryInfo folder)
		{
			if (!folder.Exists)
				throw new DirectoryNotFoundException().AddData(folder, nameof(folder));
		}

		/// <summary>
		/// Builds a FileInfo whose name comes from GetRandomAlphaNumChars with length argument 16;
		/// no file is written.
		/// </summary>
		public static FileInfo CreateRandomFile(this DirectoryInfo folder)
		{
			var fileName = RandomExtensions.GetRandomAlphaNumChars(Random.Shared, 16, false);
			return new FileInfo(Path.Combine(folder.FullName, fileName));
		}
	
		/// <exception cref="ArgumentNullException">di and/or relativeFilePath are null</exception>
		/// <exception cref="ArgumentException">relativeFilePath is an absolute path</exception>
		/// <exception cref="ArgumentException"><paramref name="relativeFilePath"/> is an absolute path</exception>
		public static string GetFilePath([NotNull] this DirectoryInfo di, [NotNull] string relativeFilePath)
		{
			if (di == null) throw new ArgumentNullException(nameof(di));
			if (relativeFilePath == null) throw new ArgumentNullException(nameof(relativeFilePath));
			// Path.Combine drops di.FullName when the second part is rooted, so
			// Combine(@"C:\data", @"D:\x") gives @"D:\x"; this check prevents that.
			if (Path.IsPathRooted(relativeFilePath)) throw new ArgumentException("Must be a relative path.", nameof(relativeFilePath)) { Data = { ["value"] = relativeFilePath } };
			return Path.Combine(di.FullName, relativeFilePath);
		}
	
		/// <exception cref="ArgumentNullException">di and/or relativeFilePath are null</exception>
		/// <exception cref="ArgumentException">relativeFilePath is an absolute path</exception>
		/// <exception cref="ArgumentException"><paramref name="relativeFilePath"/> is an absolute path</exception>
		public static FileInfo GetFileInfo([NotNull] this DirectoryInfo di, [NotNull] string relativeFilePath) =>
			new FileInfo(GetFilePath(di, relativeFilePath));

		/// <summary>
		/// With root C:\root, Subdir("a", "b") gives C:\root\a\b; with no names it returns the same
		/// path; no folders are created.
		/// </summary>
		public static DirectoryInfo Subdir(this DirectoryInfo di, params string[] subdirectoryNames) =>
			new DirectoryInfo(Path.Combine(new[]{di.FullName}.Concat(subdirectoryNames).ToArray()));

		public static DriveInfo GetDrive(this DirectoryInfo directory)
		{
			return new DriveInfo(directory.Root.FullName);
		}

		public static Task<long> GetDirectorySize([NotNull] this DirectoryInfo d, bool recursive, CancellationToken ct = default)
		{
			// Checked before Task.Run, so a null d throws at call time instead of faulting the
			// returned task.
			if (d == null) throw new ArgumentNullException(nameof(d));
			Task<long> size = Task.Run(() =>
			{
				// This check stops the work before enumeration starts; WithCancellation lets the
				// token interrupt the parallel sum partway through.
				ct.ThrowIfCancellationRequested();
				var fileSizeSum = d.EnumerateFiles("*.*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
								   .AsParallel()
								   .WithCancellation(ct)
								   .Sum(fi => fi.Length);
				return fileSizeSum;
			}, ct);
			return size;
		}
		
		/// <exception cref="ArgumentNullException">path and/or otherPath are null</exception>
		/// <exception cref="NotImplementedException">System is not Windows, Linux, nor MacOs</exception>
		public static bool IsSameDirectoryPath([NotNull] this DirectoryInfo path, [NotNull] DirectoryInfo otherPath)
		{
			if (path == null) throw new ArgumentNullException(nameof(path));
			if (otherPath == null) throw new ArgumentNullException(nameof(otherPath));
			// Passes the comparison of the two FullName strings to the string overload.
			return path.FullName.IsSameDirectoryPath(otherPath.FullName);
		}
	}
}
