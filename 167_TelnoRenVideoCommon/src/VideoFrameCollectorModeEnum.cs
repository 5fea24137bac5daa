namespace TelnoRen.Video.Common
{
	/// <summary>
	/// How a frame collector takes in the frames a streamer hands it.
	/// </summary>
	public enum VideoFrameCollectorModeEnum
	{
		/// <summary>
		/// The streamer's buffer is its own (it may be reused or freed once FrameReceived returns),
		/// so the collector copies each frame into a buffer of its ring buffer.
		/// </summary>
		CopyBufferDeepCopyToRingBuffer,

		/// <summary>
		/// The streamer writes straight into ring buffer slots it takes with
		/// DirectRingBufferGetEmptyBuffer and gives back with DirectRingBufferEnqueueBuffer, so a
		/// received frame is already in the ring and is not copied.
		/// </summary>
		DirectIntoRingBuffer
	}
}
