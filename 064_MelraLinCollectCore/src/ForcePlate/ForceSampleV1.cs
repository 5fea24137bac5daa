/*
 * Holds one timestamped reading of seven force channels (four Z corners, front and back X, middle
 * Y) as immutable UnitsNet Force values, with value equality, re-timing and conversion to the
 * domain ForceSample. Readings enter as Force values or as kilogram-force doubles and leave
 * through ToForceSample as doubles in a fixed channel order. ForceSampleV1List wraps a read-only
 * sequence of these readings together with a zero-level reading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnitsNet;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using ForceSample = MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate.ForceSample;

namespace MelraLin.Collect.Core.ForcePlate
{
    public class ForceSampleV1 : ITimeSample<ForceSampleV1>, IEquatable<ForceSampleV1>
    {
        /// <summary>
        /// Shared instance built by the parameterless constructor, so every Force field holds
        /// default(Force) and Time is TimeSpan.Zero.
        /// </summary>
        public static ForceSampleV1 Zero { get; } = new ForceSampleV1();

        public readonly Force FrontLeftZ;
        public readonly Force FrontRightZ;
        public readonly Force BackLeftZ;
        public readonly Force BackRightZ;
        public readonly Force FrontX;
        public readonly Force BackX;
        public readonly Force MiddleY;

        public ForceSampleV1()
        {
        }

        public ForceSampleV1(Force frontLeftZ, Force frontRightZ, Force backLeftZ, Force backRightZ, Force frontX, Force backX, Force middleY, TimeSpan time)
        {
            FrontLeftZ = frontLeftZ;
            FrontRightZ = frontRightZ;
            BackLeftZ = backLeftZ;
            BackRightZ = backRightZ;
            FrontX = frontX;
            BackX = backX;
            MiddleY = middleY;

            Time = time;
        }

        /// <summary>
        /// Each argument is wrapped with Force.FromKilogramsForce, so 70.0 becomes a Force whose
        /// KilogramsForce property reads 70.0.
        /// </summary>
        public ForceSampleV1(double frontLeftZKg, double frontRightZKg, double backLeftZKg, double backRightZKg, double frontXKg, double backXKg, double middleYKg, TimeSpan time) : this(Force.FromKilogramsForce(frontLeftZKg), Force.FromKilogramsForce(frontRightZKg), Force.FromKilogramsForce(backLeftZKg), Force.FromKilogramsForce(backRightZKg), Force.FromKilogramsForce(frontXKg), Force.FromKilogramsForce(backXKg), Force.FromKilogramsForce(middleYKg), time)
        {
        }

        public TimeSpan Time { get; }

        public override string ToString()
        {
            // The "0.##" format keeps at most two decimals and drops trailing zeros: 12.345 prints
            // as 12.35 and 3.0 prints as 3.
            return string.Format("[[FLZ: {0:0.##} kg], [FRZ: {1:0.##} kg], [BLZ: {2:0.##} kg], [BRZ: {3:0.##} kg], [FrontX: {4:0.##} kg], [BackX: {5:0.##}], [MiddleY {6:0.##}]",
                FrontLeftZ.KilogramsForce,
                FrontRightZ.KilogramsForce,
                BackLeftZ.KilogramsForce,
                BackRightZ.KilogramsForce,
                FrontX.KilogramsForce,
                BackX.KilogramsForce,
                MiddleY.KilogramsForce);
        }

        /// <summary>
        /// The fields are readonly, so changing the time produces a new sample that keeps all seven
        /// forces.
        /// </summary>
        public ForceSampleV1 WithTime(TimeSpan t)
        {
            return new ForceSampleV1(FrontLeftZ, FrontRightZ, BackLeftZ, BackRightZ, FrontX, BackX, MiddleY, t);
        }

        public ForceSample ToForceSample()
        {
            // Each value is narrowed to float and then widened back to double below, so the
            // ForceSample carries only float precision; for example, 0.1 comes back as about
            // 0.10000000149.
            var values = new[]
            {
                (float)FrontLeftZ.KilogramsForce,
                (float)FrontRightZ.KilogramsForce,
                (float)BackLeftZ.KilogramsForce,
                (float)BackRightZ.KilogramsForce,
                (float)FrontX.KilogramsForce,
                (float)BackX.KilogramsForce,
                (float)MiddleY.KilogramsForce,
            };

            // The seven values are passed in the array's fixed order next to
            // V1Indices.AllChannels, so reordering the array changes what ForceSample receives at
            // each position.
            return new ForceSample(ForcePlateDataChannels.V1Indices.AllChannels, Array.ConvertAll(values, v => (double)v), Time);
        }

        public bool Equals(ForceSampleV1 other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // All seven forces and Time must match, so the same forces at different times are not
            // equal.
            return FrontLeftZ.Equals(other.FrontLeftZ)
                   && FrontRightZ.Equals(other.FrontRightZ)
                   && BackLeftZ.Equals(other.BackLeftZ)
                   && BackRightZ.Equals(other.BackRightZ)
                   && FrontX.Equals(other.FrontX)
                   && BackX.Equals(other.BackX)
                   && MiddleY.Equals(other.MiddleY)
                   && Time.Equals(other.Time);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact runtime type, so an instance of a derived type never equals a
            // base instance through this overload.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ForceSampleV1)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply-and-xor chain wrap on overflow instead of throwing.
            // Fields are mixed in the same set Equals compares, so equal samples hash equally.
            unchecked
            {
                var hashCode = FrontLeftZ.GetHashCode();
                hashCode = (hashCode * 397) ^ FrontRightZ.GetHashCode();
                hashCode = (hashCode * 397) ^ BackLeftZ.GetHashCode();
                hashCode = (hashCode * 397) ^ BackRightZ.GetHashCode();
                hashCode = (hashCode * 397) ^ FrontX.GetHashCode();
                hashCode = (hashCode * 397) ^ BackX.GetHashCode();
                hashCode = (hashCode * 397) ^ MiddleY.GetHashCode();
                hashCode = (hashCode * 397) ^ Time.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(ForceSampleV1 left, ForceSampleV1 right)
        {
            // The static object.Equals returns true when both sides are null and false when only
            // one is null. Otherwise it calls the virtual Equals(object) above.
            return Equals(left, right);
        }

        public static bool operator !=(ForceSampleV1 left, ForceSampleV1 right)
        {
            return !Equals(left, right);
        }
    }


    public class ForceSampleV1List : IReadOnlyList<ForceSampleV1>
    {
        /// <summary>
        /// A zero-length frame array with the shared Zero sample as its zero level.
        /// </summary>
        public static ForceSampleV1List Empty { get; } = new ForceSampleV1List(new ForceSampleV1[0], ForceSampleV1.Zero);

        public ForceSampleV1List(IReadOnlyList<ForceSampleV1> frames, ForceSampleV1 zeroLevel)
        {
            Frames = frames ?? throw new ArgumentNullException(nameof(frames));
            // Unlike frames, zeroLevel is not null-checked.
            ZeroLevel = zeroLevel;
        }

        /// <summary>
        /// A sequence that is already an IReadOnlyList is kept as-is without copying, so later
        /// changes to a mutable list show through. Any other sequence is enumerated once into a
        /// read-only wrapper. If frames is null, ToList throws ArgumentNullException.
        /// </summary>
        public ForceSampleV1List(IEnumerable<ForceSampleV1> frames, ForceSampleV1 zeroLevel) : this(frames as IReadOnlyList<ForceSampleV1> ?? frames.ToList().AsReadOnly(), zeroLevel)
        {
        }

        public int Count => Frames.Count;

        public IReadOnlyList<ForceSampleV1> Frames { get; }

        public ForceSampleV1 ZeroLevel { get; }

        public IEnumerator<ForceSampleV1> GetEnumerator()
        {
            return Frames.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public ForceSampleV1 this[int index] => Frames[index];
    }
}
