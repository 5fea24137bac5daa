/*
 * Holds capture counters for a source and rendering counters for an endpoint as plain value
 * structs, each with a one-line ToString listing every field.
 */
namespace TelnoRen.Video.Interfaces
{
	public struct VideoSourceStatistics
	{
		public double MaxFrameRate;
		public double CurrentFrameRate;
		/// <summary>
		/// These counts are unsigned, so they start at zero and cannot hold negative values.
		/// </summary>
		public uint FramesReceived;
		public uint FramesDropped;

		public override string ToString()
		{
			return string.Format("VideoSourceStatistics: MaxFrameRate: {0}, CurrentFrameRate: {1}, FramesReceived: {2}, FramesDropped: {3}", MaxFrameRate, CurrentFrameRate, FramesReceived, FramesDropped);
		}
	}

	public struct VideoEndpointStatistics
	{

		public double AverageFrameRate;
		public int AverageSyncOffset;
		public int StdDevSyncOffset;
		public uint FramesDrawn;
		public uint FramesDropped;
		public int Jitter;

		public override string ToString()
		{
			// Values are formatted with the current culture, so the decimal separator of
			// AverageFrameRate can differ between machines.
			return string.Format("VideoEndpointStatistics: AvgFrameRate: {0}, AvgSyncOffset: {1}, StdDevSyncOffset: {2}, FramesDrawn: {3}, FramesDropped: {4}, Jitter: {5}", AverageFrameRate, AverageSyncOffset, StdDevSyncOffset, FramesDrawn, FramesDropped, Jitter);
		}
	}

}
