using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelraLin.MotionCatalyst.DomainModel.Entities.Golf
{
    public class ShaftFitting
    {
        /// <summary>
        /// The key is the take id, so a take has at most one shaft fitting.
        /// </summary>
        [Key]
        public virtual int TakeId { get; set; }

        [ForeignKey(nameof(TakeId))]
        public virtual Takes.Take Take { get; set; }

        /// <summary>
        /// Provider which was used to calculate shaft flex.
        /// </summary>
        public ShaftFittingProviderEnum Provider { get; set; }

        public string Shaft { get; set; }
        /// <summary>
        /// Nullable measurements; null means the provider did not supply the value.
        /// </summary>
        public double? StaticMass { get; set; }
        public double? LateralSpeed { get; set; }
        public double? PeakLateralSpeed { get; set; }
        public double? PeakLateralTime { get; set; }
        public double? VerticalForce { get; set; }
        public double? PeakForce { get; set; }

        /// <summary>
        /// Date/time used by higher level business logic to determine when to
        /// ask for user permission to update this value in the database.
        /// </summary>
        public DateTime LastUpdate { get; set; }
    }
}
