namespace TelnoRen.Video.DirectShow.Definitions.MediaLooks
{
	/// <summary>
	/// Class interface of the MediaLooks screen-capture coclass (CoMLScreenCapClass): the
	/// IMLScreenCap members.
	/// </summary>
	public interface CoMLScreenCap : IMLScreenCap
	{
	}
}
