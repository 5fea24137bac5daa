/*
 * Holds one shot's launch measurements as nullable doubles, copied from any ILaunchData. Its
 * properties carry [Property] mapping attributes, while the class itself has no ActiveRecord
 * attribute. A null on the source is copied through unchanged rather than replaced by a number.
 */
using Castle.ActiveRecord;
using TelnoRen.Common.Interfaces;
using TelnoRen.Utilities.Conversion;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common;
using TelnoRen.Common.Units;
using TelnoRen.DALRETIX.Common;

namespace TelnoRen.Model.Persistence.DB.Entities.LaunchMonitor
{
    /// <summary>
    /// Interface for basic launch monitor data.
    /// </summary>
    public class DBLaunchData : ILaunchData
    {
        public DBLaunchData()
        {

        }

        /// <summary>
        /// Copies all twenty-one values one to one, nulls included. For example, a source with
        /// ClubSpeed 40.2 and SpinRate null gives the same two values here. With a null source,
        /// every property stays null.
        /// </summary>
        public DBLaunchData(ILaunchData data)
        {
            if (data != null)
            {
                ClubSpeed = data.ClubSpeed;
                BallSpeed = data.BallSpeed;
                // Copied as given, not recomputed from the ball and club speeds.
                SmashFactor = data.SmashFactor;
                BallHorizontalAngle = data.BallHorizontalAngle;
                BallVerticalAngle = data.BallVerticalAngle;
                DynamicLoft = data.DynamicLoft;
                FaceAngle = data.FaceAngle;
                SpinRate = data.SpinRate;
                SpinAxisHorizontal = data.SpinAxisHorizontal;
                SpinAxisVertical = data.SpinAxisVertical;
                ClubPath = data.ClubPath;
                AttackAngle = data.AttackAngle;
                SwingPlaneHorizontal = data.SwingPlaneHorizontal;
                SwingPlaneVertical = data.SwingPlaneVertical;
                ClubStrikeDirection = data.ClubStrikeDirection;
                ClubStrikeDirectionVertical = data.ClubStrikeDirectionVertical;
                DCOR = data.DCOR;
                BackspinMagnitude = data.BackspinMagnitude;
                SidespinMagnitude = data.SidespinMagnitude;
                SidespinMod = data.SidespinMod;
                ImpactElevation = data.ImpactElevation;
            }
        }

        /// <summary>
        /// Nullable, so an absent measurement stays null rather than becoming 0.0. The same holds
        /// for every property below.
        /// </summary>
        [Property] public virtual double? ClubSpeed { get; set; }

        [Property] public virtual double? BallSpeed { get; set; }

        [Property] public virtual double? SmashFactor { get; set; }

        [Property] public virtual double? BallHorizontalAngle { get; set; }

        [Property] public virtual double? BallVerticalAngle { get; set; }

        [Property] public virtual double? DynamicLoft { get; set; }

        [Property] public virtual double? FaceAngle { get; set; }

        [Property] public virtual double? SpinRate { get; set; }

        [Property] public virtual double? SpinAxisHorizontal { get; set; }

        [Property] public virtual double? SpinAxisVertical { get; set; }

        [Property] public virtual double? ClubPath { get; set; }

        [Property] public virtual double? AttackAngle { get; set; }

        [Property] public virtual double? SwingPlaneHorizontal { get; set; }

        [Property] public virtual double? SwingPlaneVertical { get; set; }

        [Property] public virtual double? ClubStrikeDirection { get; set; }

        [Property] public virtual double? ClubStrikeDirectionVertical { get; set; }

        [Property] public virtual double? DCOR { get; set; }

        [Property] public virtual double? BackspinMagnitude { get; set; }

        [Property] public virtual double? SidespinMagnitude { get; set; }

        [Property] public virtual double? SidespinMod { get; set; }

        [Property] public virtual double? ImpactElevation { get; set; }

        /// <summary>
        /// Assigns 0.0, not null, to ClubSpeed through SwingPlaneVertical, so afterwards those read
        /// as measured zeros. ClubStrikeDirection, ClubStrikeDirectionVertical, DCOR,
        /// BackspinMagnitude, SidespinMagnitude, SidespinMod and ImpactElevation are not assigned
        /// here and keep their values.
        /// </summary>
        public virtual void Clear()
        {
            ClubSpeed = 0.0;
            BallSpeed = 0.0;
            SmashFactor = 0.0;
            BallHorizontalAngle = 0.0;
            BallVerticalAngle = 0.0;
            DynamicLoft = 0.0;
            FaceAngle = 0.0;
            SpinRate = 0.0;
            SpinAxisHorizontal = 0.0;
            SpinAxisVertical = 0.0;
            ClubPath = 0.0;
            AttackAngle = 0.0;
            SwingPlaneHorizontal = 0.0;
            SwingPlaneVertical = 0.0;
        }
    }
}
