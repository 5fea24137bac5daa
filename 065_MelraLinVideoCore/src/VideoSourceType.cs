namespace MelraLin.Video.Core
{
	/// <summary>
	/// used for association purposes with Video.Core (where standard ids are stored for all of the camera types)
	/// </summary>
	public enum VideoSourceType
	{
		/// <summary>
		/// Unknown is value 0, so an unassigned source type reads as Unknown.
		/// </summary>
		Unknown,
		DirectShow,
		DV,
		ProsilicaGigE,
		PointGrey,
		File,
		IDSUEye,
		Ximea,
		Halcon,
		DebugCam
	}
}
