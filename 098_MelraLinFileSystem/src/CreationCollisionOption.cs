namespace MelraLin.FileSystem
{
	/// <summary>
	/// Specifies options for what to do if the directory/file already exists.
	/// </summary>
	public enum CreationCollisionOption
	{
		/// <summary>
		/// <para><b>For FOLDERS</b>.</para>
		/// <para>Append the new name with a number if the folder already exists.</para>
		/// </summary>
		None,

		/// <summary>
		/// <para><b>For FILES</b>.</para>
		/// <para>Replace the old file with the new one.</para>
		/// </summary>
		ReplaceExisting,

		/// <summary>
		/// <para><b>For FILES/FOLDERS</b>.</para>
		/// <para>Don't create a new file/folder if a file/folder with the same name already exists.</para>
		/// </summary>
		FailIfExists,

		/// <summary>
		/// <para><b>For FOLDERS</b>.</para>
		/// <para>Open the existing folder.</para>
		/// </summary>
		OpenIfExists,
	}
}
