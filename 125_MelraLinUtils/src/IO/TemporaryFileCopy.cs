using System;
using System.IO;
using JetBrains.Annotations;

namespace MelraLin.Utils.IO
{
	/// <summary>
	/// Represents a temporary file that is created in the system's temp directory and is a copy of another file.
	/// </summary>
	public sealed class TemporaryFileCopy : IDisposable
	{
		private bool _isDisposed;

		public TemporaryFileCopy(string file)
			: this(new FileInfo(file)) { }

		/// <summary>
		/// The copy is made at construction, so a missing source throws here and no instance exists
		/// to dispose.
		/// </summary>
		public TemporaryFileCopy(FileInfo file)
		{
			// GetRandomFileName only produces a name and creates nothing on disk. CopyTo with
			// overwrite true replaces any file at that path.
			var fileName = System.IO.Path.GetRandomFileName();
			var tempDir = System.IO.Path.GetTempPath();
			TempFile = new FileInfo(System.IO.Path.Combine(tempDir, fileName));
			file.CopyTo(TempFile.FullName, true);
			// Assigning replaces all attributes, so a read-only flag copied from the source is
			// dropped. A read-only flag would stop the later delete.
			TempFile.Attributes = FileAttributes.Temporary;
		}

		/// <inheritdoc />
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~TemporaryFileCopy()
		{
			Dispose(false);
		}

		/// <summary>
		/// Provides information about the temporary file.
		/// </summary>
		[NotNull]
		public FileInfo TempFile { get; }

		/// <summary>
		/// Dispose the specified isDisposing.
		/// </summary>
		/// <param name="isDisposing">Iff false, called from Finalize and shouldn't touch other objects.</param>
		private void Dispose(bool isDisposing)
		{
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

		private void TryDelete()
		{
			try
			{
				if (System.IO.File.Exists(TempFile.FullName))
					TempFile.Delete();
			}
			catch (Exception)
			{
			}
		}
	}
}
