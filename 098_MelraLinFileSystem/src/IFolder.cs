using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace MelraLin.FileSystem
{
	/// <summary>
	/// Represents a directory on the filesystem providing basic IO operations.
	/// </summary>
	/// <remarks>
	/// Uses the asynchronous programming style introduced in .NET 4.5.
	/// Methods are named with the Async suffix and are ideally used with the
	/// await keyword. Returned Task objects can control threading, do parallel
	/// methods and deal with exceptions. For more information see
	/// http://msdn.microsoft.com/en-us/library/hh191443.aspx.
	/// </remarks>
	public interface IFolder
	{
    /// <summary>
    /// The folder that contains this one.
    /// </summary>
    IFolder Parent { get; }

		string Name { get; }
    string Path { get; }

		/// <summary>
		/// Creates a new file in this directory.
		/// </summary>
		/// <throws>
		/// IOException when file already exists and 
		/// it cannot be overwritten.
		/// </throws>
		Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option = CreationCollisionOption.None);

		/// <summary>
		/// Creates a new subdirectory in this directory.
		/// </summary>
		/// <throws>
		/// IOException if file already exits with same name.
		/// </throws>
		Task<IFolder> CreateFolderAsync([NotNull] string desiredName, CreationCollisionOption option = CreationCollisionOption.None);

    /// <summary>
    /// Create this folder.
    /// </summary>
    /// <throws>IOException if it already exists as a file.</throws>
    Task CreateAsync(CreationCollisionOption option = CreationCollisionOption.None);

    /// <summary>
    /// Deletes this folder; DeleteContents runs this on every subfolder concurrently.
    /// </summary>
    Task DeleteAsync();

    /// <summary>
    /// Looks up a file in this folder by name.
    /// </summary>
    Task<IFile> GetFile(string name);

		/// <summary>
		/// Only suitable for small folders (less than a few hundred items).
    /// </summary>
    Task<IList<IFile>> GetFiles();

		/// <summary>
		/// Looks up a subfolder in this folder by name.
		/// </summary>
		Task<IFolder> GetFolder(string name);

		/// <summary>
		/// Only suitable for small folders (less than a few hundred items).
    /// </summary>
    Task<IList<IFolder>> GetFolders();

    /// <summary>
    /// Synchronous check; a result can be out of date once awaited operations run.
    /// </summary>
    bool Exists();
	}
}
