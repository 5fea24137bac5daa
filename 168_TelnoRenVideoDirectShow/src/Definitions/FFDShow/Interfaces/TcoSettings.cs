namespace TelnoRen.Video.DirectShow.Definitions.FFDShow.Interfaces
{
	/// <summary>
	/// Codec settings of the encoder (read and written through IffdshowEnc.getCoSettingsPtr/setCoSettingsPtr); no field of it is read here.
	/// </summary>
	public class TcoSettings
	{
	}
}
