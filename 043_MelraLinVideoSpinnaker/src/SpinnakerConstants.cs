namespace MelraLin.Video.Spinnaker;

/// Shared technical constants for the Spinnaker SDK integration
/// Contains all magic numbers and configuration values used across Spinnaker classes
public static class SpinnakerConstants
{
	#region USB3 Constants
	/// USB3 packet size constraint (bytes)
	public const ulong USB3_PACKET_SIZE = 1024UL;
	#endregion

	#region Buffer Constants
	/// Cap on zero-copy image bytes held across all pool instances, in bytes
	public const ulong MAX_RETAINED_ZERO_COPY_BYTES = 2UL * 1024 * 1024 * 1024;
	
	/// Default internal Spinnaker SDK buffer duration in seconds
	public const double DEFAULT_SDK_BUFFER_DURATION = 0.5;
	
	/// Minimum recommended SDK buffers before warning of potential decoupling issues
	public const int LOW_BUFFER_WARNING_THRESHOLD = 5;
	#endregion

	#region Timeout Constants
	/// Acquisition timeout for GetNextImage calls (milliseconds)
	public const uint ACQUISITION_TIMEOUT_MS = 500;
	
	/// Maximum consecutive timeouts before investigation
	public const int MAX_CONSECUTIVE_TIMEOUTS = 100;
	
	/// Timeout warning interval (every N consecutive timeouts)
	public const int TIMEOUT_WARNING_INTERVAL = 10;
	
	/// Acquisition thread startup timeout (milliseconds)
	public const int ACQUISITION_THREAD_STARTUP_TIMEOUT_MS = 10000;
	#endregion

	#region Buffer Sizing Constants
	/// Base buffer requirements for Spinnaker
	public const uint MIN_SDK_BUFFERS = 10;
	/// <summary>
	/// Frame and packet counts, with packet sizes in bytes.
	/// </summary>
	public const uint MIN_RING_BUFFER_FRAMES = 5;
	public const long DEFAULT_GIGE_PACKET_SIZE = 9000;
	public const long SMALL_PACKET_SIZE_THRESHOLD = 1400;
	public const uint PIXEL_CORRECTION_BYTES = 16;
	public const double DEFAULT_FRAME_RATE = 30.0;
	
	/// Buffer configuration defaults
	public const uint DEFAULT_TOTAL_BUFFERS = 20;
	public const uint DEFAULT_SDK_BUFFERS = 10;
	public const uint DEFAULT_RING_BUFFERS = 10;
	
	/// Buffer validation thresholds
	public const uint BUFFER_MISMATCH_THRESHOLD = 1000;
	/// <summary>
	/// Inclusive bounds of a buffer-count range treated as suspect.
	/// </summary>
	public const uint PROBLEMATIC_BUFFER_RANGE_MIN = 3000;
	public const uint PROBLEMATIC_BUFFER_RANGE_MAX = 4000;
	#endregion

	#region Diagnostic Constants
	/// Diagnostic frequencies and intervals
	public static class DiagnosticIntervals
	{
		/// <summary>
		/// Intervals in seconds.
		/// </summary>
		public const int BUFFER_DIAGNOSTIC_SECONDS = 30;
		public const int BUFFER_TRACE_SAMPLE_SECONDS = 5;
		public const int DISPOSAL_TRACE_BATCH_SECONDS = 10;
	}
	#endregion
}
