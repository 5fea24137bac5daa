namespace MelraLin.FileSystem
{
	/// <summary>
	/// Provides filesystem utilities.
	/// </summary>
	public interface IFileSystem
	{
		/// <summary>
		/// Gets a folder with 
		/// public access to the applications local folder
		/// that you can store transient data.
		/// </summary>
		IFolder LocalStorage { get; }

		/// <summary>
		/// Gets a folder with access to the shared folder
		/// that can be used to store settings or any information
		/// you want to be roamed to the user's other devices.
		/// </summary>
		IFolder RoamingStorage { get; }

		/// <summary>
		/// Gets an IFile for a path.
		/// </summary>
		IFile GetFileFromPath(string path);

    /// <summary>
    /// Gets an IFolder for a path. Unlike storage folders, these two take arbitrary paths.
    /// </summary>
    IFolder GetFolderFromPath(string path);
	}
}
