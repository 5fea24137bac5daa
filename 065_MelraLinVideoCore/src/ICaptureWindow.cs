/*
 * A capture window exposes a settable consumer for buffered video.
 */
namespace MelraLin.Video.Core
{
	public interface ICaptureWindow
	{
		IMediaSinkConsumer VideoConsumerBuffering { get; set; }
	}
}
