namespace TelnoRen.Collect.Interfaces
{
    /// <summary>
    /// PlayerID and Hole are nullable, so null means not given. The names are strings and may also
    /// be null.
    /// </summary>
    public class StrokeConditions : IStrokeConditions
    {
        /// <summary>
        /// Gets or sets player name
        /// </summary>
        public string PlayerName { get; set; }

        /// <summary>
        /// Gets or sets player ID
        /// </summary>
        public uint? PlayerID { get; set; }

        /// <summary>
        /// Gets or sets course name
        /// </summary>
        public string CourseName { get; set; }

        /// <summary>
        /// Gets or sets hole number
        /// </summary>
        public uint? Hole { get; set; }

        /// <summary>
        /// Gets or sets ball name
        /// </summary>
        public string BallName { get; set; }

        /// <summary>
        /// Gets or sets club name
        /// </summary>
        public string ClubName { get; set; }
    }
}
