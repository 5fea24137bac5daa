namespace MelraLin.FileSystem
{
	/// <summary>
	/// Specifies options for what to do if a destination is already occupied when moving a file.
	/// </summary>
	public enum MoveCollisionOption
	{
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
	}
}
