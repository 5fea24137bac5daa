/*
 * Holds a sample's native buffers alongside their per-line sizes.
 */
namespace MelraLin.Video.Core
{
	public interface ISampleBuffer
	{
		INativeBuffer[] Buffers { get; }
		int[] LineSizes { get; }
	}
}
