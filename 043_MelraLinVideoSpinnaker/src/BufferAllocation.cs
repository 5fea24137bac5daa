namespace MelraLin.Video.Spinnaker;

/// <summary>
/// Represents buffer allocation information showing how SDK and Ring buffers are allocated
/// </summary>
public sealed class BufferAllocation
{
	/// <summary>
	/// Gets or sets the total number of buffers in the cluster
	/// </summary>
	public uint TotalBuffers { get; set; }

	/// <summary>
	/// Gets or sets the number of buffers reserved for the SDK
	/// </summary>
	public uint SdkReservedBuffers { get; set; }

	/// <summary>
	/// Gets or sets the number of buffers available for ring buffer
	/// </summary>
	public uint RingBuffers { get; set; }

	/// <summary>
	/// Gets or sets the frame rate in frames per second
	/// </summary>
	public double FrameRate { get; set; }

	/// <summary>
	/// Gets or sets the total duration of buffers in seconds
	/// </summary>
	public TimeSpan BufferDuration { get; set; }

	/// <summary>
	/// Gets the percentage of buffers allocated to SDK
	/// </summary>
	public double SdkAllocationPercentage =>
		TotalBuffers > 0 ? (SdkReservedBuffers * 100.0 / TotalBuffers) : 0;

	/// <summary>
	/// Gets the duration of buffers allocated for ring buffer
	/// </summary>
	public TimeSpan RingBufferDuration =>
		FrameRate > 0 ? TimeSpan.FromSeconds(RingBuffers / FrameRate) : TimeSpan.Zero;

	/// <summary>
	/// Gets the duration of buffers allocated for SDK
	/// </summary>
	public TimeSpan SdkBufferDuration =>
		FrameRate > 0 ? TimeSpan.FromSeconds(SdkReservedBuffers / FrameRate) : TimeSpan.Zero;

	/// <summary>
	/// Returns a string representation of the buffer allocation
	/// </summary>
	public override string ToString()
	{
		// Durations are worked out when the string is built. For example, 150 total, 30 SDK and
		// 120 ring buffers at 60 fps show SDK=30 (20.0%), SDK Duration=500ms, Ring Duration=2.0s.
		// A zero TotalBuffers or a non-positive FrameRate shows 0% and zero durations instead of
		// failing.
		return $"BufferAllocation: Total={TotalBuffers}, " +
		       $"SDK={SdkReservedBuffers} ({SdkAllocationPercentage:F1}%), " +
		       $"Ring={RingBuffers}, " +
		       $"SDK Duration={SdkBufferDuration.TotalMilliseconds:F0}ms, " +
		       $"Ring Duration={RingBufferDuration.TotalSeconds:F1}s";
	}
}
