namespace TelnoRen.Video.DirectShow.Definitions.FFDShow.Interfaces
{
	/// <summary>
	/// Encoding statistics of the encoder (IffdshowEnc.getEncStats); no field of it is read here.
	/// </summary>
	public class TencStats
	{
	}
}
