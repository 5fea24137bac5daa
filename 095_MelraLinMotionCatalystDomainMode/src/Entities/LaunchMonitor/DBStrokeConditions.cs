namespace MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitor
{
    using Castle.ActiveRecord;

    /// <summary>
    /// Player, course and equipment details for a shot, sharing its key with LaunchMonitorData.
    /// </summary>
    [ActiveRecord("StrokeConditions")]
    public class DBStrokeConditions : EntityBaseClass
    {
        /// <summary>
        /// New instances use "N/A" placeholders, while Clear uses empty strings, so the two states
        /// can be told apart.
        /// </summary>
        public DBStrokeConditions()
        {
            PlayerID = 0;
            PlayerName = "N/A";
            CourseName = "N/A";
            Hole = 0;
            BallName = "N/A";
            ClubName = "N/A";
        }

        /// <summary>
        /// The name of the ball detected by telnoren or some other launch monitor (e.g. Rapsodo)
        /// </summary>
        [Property]
        public virtual string BallName { get; set; }

        /// <summary>
        /// The name of the club detected by telnoren or some other launch monitor (e.g. Rapsodo)
        /// </summary>
        [Property]
        public virtual string ClubName { get; set; }

        [Property]
        public virtual string CourseName { get; set; }

        /// <summary>
        /// The golf hole detected by telnoren or some other launch monitor (e.g. Rapsodo)
        /// </summary>
        [Property]
        public virtual uint? Hole { get; set; }

        /// <summary>
        /// The ID comes from LaunchMonitorData, which its StrokeConditions setter assigns.
        /// </summary>
        [PrimaryKey(PrimaryKeyType.Foreign, "LaunchMonitorDataID")]
        public override int id { get; set; }

        [OneToOne]
        public virtual LaunchMonitorData LaunchMonitorData { get; set; }

        [Property]
        public virtual uint? PlayerID { get; set; }

        [Property]
        public virtual string PlayerName { get; set; }

        /// <summary>
        /// Sets the IDs and Hole to 0 rather than null and blanks the strings, which is unlike the
        /// constructor defaults.
        /// </summary>
        public virtual void Clear()
        {
            PlayerID = 0;
            PlayerName = "";
            CourseName = "";
            Hole = 0;
            BallName = "";
            ClubName = "";
        }
    }
}
