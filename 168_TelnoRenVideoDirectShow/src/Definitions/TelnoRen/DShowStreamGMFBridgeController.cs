namespace TelnoRen.Video.DirectShow.Definitions.TelnoRen
{
	/// <summary>
	/// Class interface of the stream bridge coclass (DShowStreamGMFBridgeControllerClass): the
	/// IDShowStreamGMFBridgeController2 members.
	/// </summary>
	public interface DShowStreamGMFBridgeController : IDShowStreamGMFBridgeController2
	{
	}
}
