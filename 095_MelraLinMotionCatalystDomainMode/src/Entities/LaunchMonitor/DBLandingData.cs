/*
 * Holds one set of nullable ball-landing measurements with no key of their own; DBStrokeData
 * embeds three of them as column groups with different prefixes.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitor
{
    using Castle.ActiveRecord;

    public class DBLandingData
    {
        [Property]
        public virtual double? Carry { get; set; }

        [Property]
        public virtual double? HorizontalAngle { get; set; }

        [Property]
        public virtual double? Side { get; set; }

        [Property]
        public virtual double? Speed { get; set; }

        [Property]
        public virtual double? Time { get; set; }

        [Property]
        public virtual bool Valid { get; set; }

        [Property]
        public virtual double? VerticalAngle { get; set; }

        /// <summary>
        /// Resets to zeros and Valid false, not to nulls, so a cleared landing is persisted as zero
        /// values.
        /// </summary>
        public virtual void Clear()
        {
            Valid = false;
            Time = 0;
            Carry = 0;
            Side = 0;
            HorizontalAngle = 0;
            VerticalAngle = 0;
            Speed = 0;
        }
    }
}
