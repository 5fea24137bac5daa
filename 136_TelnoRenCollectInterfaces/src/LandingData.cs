namespace TelnoRen.Collect.Interfaces
{
    /// <summary>
    /// The members are plain doubles, so an unset landing reads as zeros. Check Valid before using
    /// the distances.
    /// </summary>
    public class LandingData : ILandingData
    {
        /// <summary>
        /// Gets or sets a value indicating whether this object has been populated with data from the Trackman
        /// </summary>
        public bool Valid { get; set; }

        /// <summary>
        /// Gets or sets time from contact in seconds
        /// </summary>
        public double Time { get; set; }

        /// <summary>
        /// Gets or sets carry in meters
        /// </summary>
        public double Carry { get; set; }

        /// <summary>
        /// Gets or sets side in meters
        /// </summary>
        public double Side { get; set; }

        /// <summary>
        /// Gets or sets horizontal angle in degrees
        /// </summary>
        public double HorizontalAngle { get; set; }

        /// <summary>
        /// Gets or sets vertical angle in degrees
        /// </summary>
        public double VerticalAngle { get; set; }

        /// <summary>
        /// Gets or sets speed in m/s
        /// </summary>
        public double Speed { get; set; }
    }
}
