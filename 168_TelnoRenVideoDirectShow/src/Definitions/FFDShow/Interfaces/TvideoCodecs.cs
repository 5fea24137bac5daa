namespace TelnoRen.Video.DirectShow.Definitions.FFDShow.Interfaces
{
	/// <summary>
	/// A video codec the encoder offers (IffdshowEnc.getVideoCodecs); no field of it is read here.
	/// </summary>
	public class TvideoCodecs
	{
	}
}
