/*
 * Per-shot measurements, made up of three landing results and the launch data as owned values,
 * using LaunchMonitorDataId as both key and foreign key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors
{
    public class StrokeData
    {
        [Key]
        public virtual int LaunchMonitorDataId { get; set; }

        /// <summary>
        /// Three separate owned LandingData values, so each one is stored in its own set of
        /// columns.
        /// </summary>
        public virtual LandingData LandingFlatImpact { get; set; }
        public virtual LandingData LandingLastMeasured { get; set; }
        public virtual LandingData LandingTotal { get; set; }
        public virtual LaunchData LaunchData { get; set; }

        [ForeignKey(nameof(LaunchMonitorDataId))]
        public virtual LaunchMonitorData LaunchMonitorData { get; set; }
    }
}
