namespace TelnoRen.Video.DirectShow.Definitions.MediaLooks
{
	/// <summary>
	/// Class interface of the MediaLooks file screen-capture coclass (CoMLScreenCapFileClass): the
	/// IMLScreenCap members.
	/// </summary>
	public interface CoMLScreenCapFile : IMLScreenCap
	{
	}
}
