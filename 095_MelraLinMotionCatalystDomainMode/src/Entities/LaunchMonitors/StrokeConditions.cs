/*
 * Per-shot context (ball, club, course, hole and player), keyed by and linked to one
 * LaunchMonitorData.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors
{
    public class StrokeConditions
    {
        [Key]
        public virtual int LaunchMonitorDataId { get; set; }

        [ForeignKey(nameof(LaunchMonitorDataId))]
        public virtual LaunchMonitorData LaunchMonitorData { get; set; }

        /// <summary>
        /// Text fields default to "N/A" and Hole and PlayerID to 0, so a new instance holds no null
        /// unless a caller sets one.
        /// </summary>
        public string BallName { get; set; } = "N/A";
        public string ClubName { get; set; } = "N/A";
        public string CourseName { get; set; } = "N/A";

        public uint? Hole { get; set; } = 0;
        public uint? PlayerID { get; set; } = 0;
        public string PlayerName { get; set; } = "N/A";
    }
}
