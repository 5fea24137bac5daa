namespace TelnoRen.Video.DirectShow.Definitions.MediaLooks
{
	/// <summary>
	/// Class interface of the MediaLooks video converter coclass (CoVidConverterClass): the
	/// IVideoConverter2 members.
	/// </summary>
	public interface CoVidConverter : IVideoConverter2
	{
	}
}
