namespace TelnoRen.Video.Common
{
	/// <summary>
	/// Takes in the frames a video source streamer delivers and keeps them in its ring buffer,
	/// in the way its Mode says, counting received and dropped frames between Start and Stop.
	/// </summary>
	public interface IVideoFrameCollector
	{
		/// <summary>
		/// Set by the streamer before it hands over the first frame or asks for a buffer.
		/// </summary>
		VideoFrameCollectorModeEnum Mode { get; set; }

		/// <summary>
		/// Starts a run: the frame counts start again from zero.
		/// </summary>
		void Start();

		void Stop();

		/// <summary>
		/// A good frame: stored in the ring buffer (copied, or already there in direct mode).
		/// </summary>
		void FrameReceived(MediaSample mediaSample);

		/// <summary>
		/// A frame whose data is unusable (incomplete or lost on the way): counted as dropped and
		/// never passed on as a good frame.
		/// </summary>
		void FrameDropped(MediaSample mediaSample);

		/// <summary>
		/// Frames the camera skipped (a gap in its frame counter), counted as dropped.
		/// </summary>
		void FramesDropped(uint num);

		/// <summary>
		/// Direct mode only: an empty ring buffer slot of at least frameSize bytes for the streamer
		/// to write a frame into.
		/// </summary>
		MediaSample DirectRingBufferGetEmptyBuffer(uint frameSize);

		/// <summary>
		/// Direct mode only: gives a slot taken with DirectRingBufferGetEmptyBuffer back to the ring buffer.
		/// </summary>
		void DirectRingBufferEnqueueBuffer(MediaSample mediaSample);
	}
}
