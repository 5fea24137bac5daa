/*
 * Holds a snapshot of buffer counts split into an overall total, an SDK-reserved share and a ring
 * share, and derives a utilization percentage for each. ToString formats them for logging, adding
 * the SDK and ring splits only when a BufferAllocation is attached.
 */
namespace MelraLin.Video.Spinnaker
{
    /// <summary>
    /// Statistics about buffer pool usage for monitoring and debugging.
    /// </summary>
    public sealed class SpinnakerBufferStatistics
    {
        public int TotalBuffers { get; set; }
        public int BuffersInUse { get; set; }
        /// <summary>
        /// Set on its own; nothing here keeps it equal to TotalBuffers minus BuffersInUse.
        /// </summary>
        public int BuffersAvailable { get; set; }
        public int SdkReservedBuffers { get; set; }
        public int SdkBuffersInUse { get; set; }
        public int SdkBuffersAvailable { get; set; }
        public int RingBuffers { get; set; }
        public int RingBuffersInUse { get; set; }
        public int RingBuffersAvailable { get; set; }
        public BufferAllocation? BufferAllocation { get; set; }

        public double UtilizationPercentage
        {
            // Multiplying by 100.0 forces floating-point division, and the zero guard avoids
            // dividing by zero: 3 in use of 8 gives 37.5, while 0 total gives 0.
            get => TotalBuffers > 0 ? (BuffersInUse * 100.0 / TotalBuffers) : 0;
        }

        public double SdkUtilizationPercentage
        {
            get => SdkReservedBuffers > 0 ? (SdkBuffersInUse * 100.0 / SdkReservedBuffers) : 0;
        }

        public double RingUtilizationPercentage
        {
            get => RingBuffers > 0 ? (RingBuffersInUse * 100.0 / RingBuffers) : 0;
        }

        public override string ToString()
        {
            if (BufferAllocation != null)
            {
                return $"Buffers: Total={BuffersInUse}/{TotalBuffers} ({UtilizationPercentage:F1}%), " +
                       $"SDK={SdkBuffersInUse}/{SdkReservedBuffers} ({SdkUtilizationPercentage:F1}%), " +
                       $"Ring={RingBuffersInUse}/{RingBuffers} ({RingUtilizationPercentage:F1}%)";
            }
            // Without an allocation, 3 of 8 in use and 5 available prints "Buffers: 3/8 (37.5%
            // utilized), Available: 5".
            return $"Buffers: {BuffersInUse}/{TotalBuffers} ({UtilizationPercentage:F1}% utilized), Available: {BuffersAvailable}";
        }
    }
}
