namespace ZalreTro
{
    /// <summary>
    /// Statistics of a <see cref="Frame"/> over one <see cref="FrameMask"/>.
    /// </summary>
    public class FrameStat
    {
        /// <summary>
        /// Number of sensels in the mask with a nonzero reading.
        /// </summary>
        public int NonZeroSenselsQt { get; set; }

        /// <summary>
        /// Sum of the readings in the mask, in frame units.
        /// </summary>
        public MeXValue TotalPressure { get; set; }

        /// <summary>
        /// Average over the nonzero sensels in the mask, in frame units.
        /// </summary>
        public MeXValue AvgPressure { get; set; }

        public RealPoint CenterOfGravity { get; set; }
    }
}
