namespace MelraLin.Utils.IO
{
	public enum FilePlacementEnum
	{
		/// <summary>
		/// The path stays relative and resolves against the current directory.
		/// </summary>
		RelativeLocal,
		SystemTempFolder,
		/// <summary>
		/// Under the user's local application data folder (%LOCALAPPDATA% on Windows).
		/// </summary>
		LocalAppData,
		/// <summary>
		/// In the system temp folder, for files that are only needed briefly (e.g. an image saved
		/// for a viewer to open).
		/// </summary>
		ShortLivedTempDir,
		// The name 110 LogCollectionService uses. ToString may print an alias.
		Temp = SystemTempFolder
	}
}
