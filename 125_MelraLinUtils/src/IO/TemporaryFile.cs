using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MelraLin.Utils.Extensions;
using JetBrains.Annotations;

namespace MelraLin.Utils.IO
{
	/// <summary>
	/// Represents a temporary file that is created in the system's temp directory.
	/// </summary>
	public sealed class TemporaryFile : IDisposable
	{
		/// <summary>
		/// When false, disposal leaves the file on disk and the instance only carries the path.
		/// </summary>
		private readonly bool _delete;

		/// <summary>
		/// Set in a finally block so a second Dispose, or the finalizer after Dispose, never tries
		/// the delete again, even if the first attempt threw.
		/// </summary>
		private bool _isDisposed;

		public TemporaryFile([NotNull] string filePath, bool delete = true)
			: this(new FileInfo(filePath), delete)
		{
			if (filePath == null) throw new ArgumentNullException(nameof(filePath));
		}

		/// <summary>
		/// Nothing is created on disk here. The instance only records the path and, if delete is
		/// true, removes the file when disposed.
		/// </summary>
		public TemporaryFile([NotNull] FileInfo file, bool delete = true)
		{
			_delete = delete;
			TempFile = file ?? throw new ArgumentNullException(nameof(file));
		}

		[CanBeNull]
		public DirectoryInfo Directory => TempFile.Directory;

		[NotNull]
		public FileInfo TempFile { get; }

		public string Name => TempFile.Name;

		public string FullName => TempFile.FullName;

		/// <exception cref="IOException">One sub folder's name is empty or '.' or '..'; or result path is too long or system error;</exception>
		/// <exception cref="ArgumentException">One sub folders contain invalid characters.</exception>
		/// <exception cref="ArgumentNullException">fileName and/or subFolders are null or contain null entries</exception>
		public static TemporaryFile WithSpecificName([NotNull] string fileName, FilePlacementEnum placement = FilePlacementEnum.SystemTempFolder, bool delete = true, [NotNull] params string[] subFolders)
		{
			if (fileName == null) throw new ArgumentNullException(nameof(fileName));
			if (subFolders == null) throw new ArgumentNullException(nameof(subFolders));
			return new TemporaryFile(GetFilePath(fileName, placement, subFolders), delete);
		}

		/// <exception cref="IOException">One sub folder's name is empty or '.' or '..'; or result path is too long or system error;</exception>
		/// <exception cref="ArgumentNullException">extension and/or subFolders are null or contain null entries.</exception>
		/// <exception cref="ArgumentException">extension is an empty string, not atleast two characters, doesn't begin with a dot character, or extension, contains invalid characters.</exception>
		public static TemporaryFile WithExtension([NotNull] string extension, DirectoryInfo folder, bool delete = true, [NotNull] params string[] subFolders)
		{
			if (extension == null) throw new ArgumentNullException(nameof(extension));
			if (subFolders == null) throw new ArgumentNullException(nameof(subFolders));
			// An empty string or a bare "." is rejected; ".x" is the shortest accepted extension.
			if (extension.Length < 2) throw new ArgumentException("Extension must be atleast two characters (dot and a letter)", nameof(extension));
			if (extension.First() != '.') throw new ArgumentException("Extension must begin with a dot character", nameof(extension));
			// Five random alphanumeric characters plus the extension, e.g. ".txt" gives a name
			// like "a1B2c.txt". Nothing here checks whether a file with that name already exists,
			// and disposal deletes whatever file is at the path.
			var fileName = $"{RandomExtensions.GetRandomAlphaNumChars(Random.Shared, 5, false)}{extension}";
			return new TemporaryFile(GetFilePath(fileName, folder, subFolders), delete);
		}

		/// <inheritdoc cref="WithExtension(string, System.IO.DirectoryInfo, bool, string[])" />
		public static TemporaryFile WithExtension([NotNull] string extension, FilePlacementEnum placement = FilePlacementEnum.SystemTempFolder, bool delete = true, [NotNull] params string[] subFolders)
		{
			if (extension == null) throw new ArgumentNullException(nameof(extension));
			if (subFolders == null) throw new ArgumentNullException(nameof(subFolders));
			if (extension.Length < 2) throw new ArgumentException("Extension must be atleast two characters (dot and a letter)", nameof(extension));
			if (extension.First() != '.') throw new ArgumentException("Extension must begin with a dot character", nameof(extension));
			var fileName = RandomExtensions.GetRandomAlphaNumChars(Random.Shared, 5, false) + extension;
			return new TemporaryFile(GetFilePath(fileName, placement, subFolders), delete);
		}

		/// <inheritdoc />
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Dispose the specified isDisposing.
		/// </summary>
		/// <param name="isDisposing">Iff false, called from Finalize and shouldn't touch other objects.</param>
		private void Dispose(bool isDisposing)
		{
			// isDisposing is not consulted, so the finalizer path also deletes the file when an
			// undisposed instance is finalized.
			try
			{
				if (_isDisposed)
					return;
				TryDelete();
			}
			finally
			{
				_isDisposed = true;
			}
		}

		~TemporaryFile()
		{
			Dispose(false);
		}

		/// <summary>
		/// Swallows every exception so Dispose and the finalizer never throw. A locked file is
		/// simply left on disk.
		/// </summary>
		private void TryDelete()
		{
			if (!_delete)
				return;
			try
			{
				if (System.IO.File.Exists(TempFile.FullName))
					TempFile.Delete();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The resource name is prefixed with the assembly's simple name unless it already starts
		/// with it, e.g. "Data.cfg" in assembly "App" becomes "App.Data.cfg". GetCallingAssembly
		/// refers to the assembly that called this method.
		/// </summary>
		public static TemporaryFile CopyFromEmbeddedResource(string resourceName, FilePlacementEnum placement = FilePlacementEnum.SystemTempFolder, Assembly assembly = null, StringComparison comparisonType = StringComparison.Ordinal, [NotNull] params string[] subFolders)
		{
			assembly = assembly ?? Assembly.GetCallingAssembly();
			var httpAssembly = assembly.GetName().Name;
			var fqResourceName = resourceName.StartsWith(httpAssembly, comparisonType)
				? resourceName
				: httpAssembly + "." + resourceName;
			using (var stream = assembly.GetManifestResourceStream(fqResourceName))
			{
				// Only the last two dot-separated parts form the file name, so "Folder.Data.cfg"
				// becomes "Data.cfg". A name without a dot yields one part, and fileParts[1] then
				// throws IndexOutOfRangeException.
				var fileParts = MoreLinq.Extensions.TakeLastExtension.TakeLast(resourceName.Split('.'), 2).ToArray();
				var nameOnlyPart = fileParts[0];
				var extensionPart = fileParts[1];
				// delete keeps its default, so the extracted file is removed when the returned
				// instance is disposed.
				var tempFile = WithSpecificName(nameOnlyPart + "." + extensionPart, placement, subFolders: subFolders);
				// Sub folders may not exist yet, and FileStream cannot create them.
				tempFile.Directory?.Create();
				// FileMode.Create overwrites any file already at that path.
				using (var fileStream = new FileStream(tempFile.TempFile.FullName, FileMode.Create))
					CopyStream(stream, fileStream);
				return tempFile;
			}
		}

		public override string ToString()
		{
			return TempFile.ToString();
		}

		private static void CopyStream(Stream input, Stream output)
		{
			// Copies in 8192-byte chunks; Read returning 0 marks the end of the input.
			byte[] buffer = new byte[8192];
			int bytesRead;
			while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
				output.Write(buffer, 0, bytesRead);
		}

		/// <inheritdoc cref="GetFilePath(string, DirectoryInfo, IEnumerable{string})" />
		/// <exception cref="IOException">One sub folder's name is empty or '.' or '..'</exception>
		/// <exception cref="ArgumentException">One sub folder's name is empty</exception>
		private static string GetFilePath([NotNull] string fileName, FilePlacementEnum placement, [NotNull] IEnumerable<string> subFolders)
		{
			if (fileName == null) throw new ArgumentNullException(nameof(fileName));
			if (subFolders == null) throw new ArgumentNullException(nameof(subFolders));
			// Sub folders come first and the file name last, e.g. ["a","b"] with "f.txt" gives
			// a\b\f.txt on Windows. Null entries are dropped before Path.Combine.
			var parts = subFolders.Concat(fileName).Where(str => str != null);
			var relativeFilePath = System.IO.Path.Combine(parts.ToArray());
			switch (placement)
			{
				case FilePlacementEnum.RelativeLocal:
					// Left relative, so it resolves against the process's current directory when
					// used.
					return relativeFilePath;
				case FilePlacementEnum.SystemTempFolder:
				case FilePlacementEnum.ShortLivedTempDir:
					return System.IO.Path.Combine(System.IO.Path.GetTempPath(), relativeFilePath);
				case FilePlacementEnum.LocalAppData:
					return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), relativeFilePath);
				default:
					// Reached by any value outside the defined members.
					throw new NotImplementedException("FilePlacementEnum: " + placement);
			}
		}

		/// <summary>
		///   <para>Builds a fully-qualified file path from the specified fileName and sub folder directory structure.</para>
		/// </summary>
		/// <param name="fileName">File's name including file extension.</param>
		/// <param name="directory">Directory that serves as the base directory for the returned file path.</param>
		/// <param name="subFolders">
		///   <para>Sub folder strings used when building the file path. You can specify single or multiple nested paths.</para>
		/// </param>
		/// <exception cref="IOException">One sub folder's name is empty or '.' or '..'</exception>
		/// <exception cref="ArgumentException">One sub folder's name is empty</exception>
		private static string GetFilePath([NotNull] string fileName, DirectoryInfo directory, [NotNull] IEnumerable<string> subFolders)
		{
			if (fileName == null) throw new ArgumentNullException(nameof(fileName));
			if (subFolders == null) throw new ArgumentNullException(nameof(subFolders));
			var parts = subFolders.Concat(fileName).Where(str => str != null);
			var relativeFilePath = System.IO.Path.Combine(parts.ToArray());
			// directory must not be null, because its FullName is read without a check.
			return System.IO.Path.Combine(directory.FullName, relativeFilePath);
		}
	}
}
