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
		LocalAppData
	}
}
