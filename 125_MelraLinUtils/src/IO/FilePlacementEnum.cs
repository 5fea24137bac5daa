namespace MelraLin.Utils.IO
{
	public enum FilePlacementEnum
	{
		/// <summary>
		/// The path stays relative and resolves against the current directory.
		/// </summary>
		RelativeLocal,
		SystemTempFolder
	}
}
