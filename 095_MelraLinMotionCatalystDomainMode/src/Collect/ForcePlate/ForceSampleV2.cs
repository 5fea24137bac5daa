/*
 * Holds one immutable force-plate reading: three force components, three moments, a center of
 * pressure and a timestamp, all fixed at construction in readonly members. WithTime re-stamps a
 * sample by copying every other value into a new instance. ToForceSample converts to the older
 * ForceSample shape. Equality, hashing, ordering and the == and != operators compare samples by
 * their member values rather than by reference.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate
{
    public class ForceSampleV2 : ITimeSample<ForceSampleV2>
    {
        /// <summary>
        /// One shared instance built by the parameterless constructor, so every member keeps its
        /// type's default value; since nothing can change after construction, all callers can share
        /// it.
        /// </summary>
        public static ForceSampleV2 Zero { get; } = new ForceSampleV2();
        /// <summary>
        /// The chained parameterless constructor does no work, so every member is set only by the
        /// assignments below.
        /// </summary>
        public ForceSampleV2(Force fx, Force fy, Force fz, Torque mx, Torque my, Torque mz, Length2d cop, TimeSpan time)
            : this()
        {
            this.Fx = fx;
            this.Fy = fy;
            this.Fz = fz;
            this.Mx = mx;
            this.My = my;
            this.Mz = mz;
            this.CoP = cop;
            this.Time = time;
        }
        public ForceSampleV2() { }

        public readonly Length2d CoP;
        /// <summary>
        /// Magnetude of force along the X-axis. 
        /// </summary>
        public readonly UnitsNet.Force Fx;
        /// <summary>
        /// Magnetude of force along the Y-axis. 
        /// </summary>
        public readonly UnitsNet.Force Fy;
        /// <summary>
        /// Magnetude of force along the Z-axis. 
        /// </summary>
        public readonly UnitsNet.Force Fz;
        /// <summary>
        /// Magnetude of moment along the X-axis. 
        /// </summary>
        public readonly UnitsNet.Torque Mx;
        /// <summary>
        /// Magnetude of moment along the Y-axis. 
        /// </summary>
        public readonly UnitsNet.Torque My;
        /// <summary>
        /// Magnetude of moment along the Z-axis. 
        /// </summary>
        public readonly UnitsNet.Torque Mz;
        public TimeSpan Time { get; }
        /// <summary>
        /// Converts this <see cref="ForceSampleV2"/> to a <see cref="ForceSample"/>. 
        /// </summary>
        public ForceSample ToForceSample()
        {
            // Each value passes through float, so double precision is lost: 0.1 N becomes about
            // 0.100000001 N. CoP has no counterpart in the call and is left out of the result.
            return new ForceSample
            (
                Force.FromNewtons((float)this.Fx.Newtons),
                Force.FromNewtons((float)this.Fy.Newtons),
                Force.FromNewtons((float)this.Fz.Newtons),
                Torque.FromNewtonMeters((float)this.Mx.NewtonMeters),
                Torque.FromNewtonMeters((float)this.My.NewtonMeters),
                Torque.FromNewtonMeters((float)this.Mz.NewtonMeters),
                this.Time
            );
        }
        public override string ToString()
        {
            // Time is not part of this text, so two samples that differ only in time print the
            // same.
            return $"[[Fx: {this.Fx}], [Fy: {this.Fy}], [Fz: {this.Fz}], [Mx: {this.Mx}], [My: {this.My}], [Mz: {this.Mz}], [CoP {this.CoP}]";
        }

        public ForceSampleV2 WithTime(TimeSpan newTime)
        {
            // Every value except Time is copied unchanged, and the original sample is not altered.
            return new ForceSampleV2(this.Fx, this.Fy, this.Fz, this.Mx, this.My, this.Mz, this.CoP, newTime);
        }

        /// <summary>
        /// Orders by Fx, then Fy, Fz, Mx, My, Mz and finally Time, stopping at the first member
        /// that differs. CoP takes no part, so samples that differ only in CoP compare as 0. A null
        /// other sorts before this sample.
        /// </summary>
        public int CompareTo(ForceSampleV2 other)
        {
            if (Object.ReferenceEquals(this, other)) return 0;
            if (Object.ReferenceEquals(null, other)) return 1;
            var fxComparison = this.Fx.CompareTo(other.Fx);
            if (fxComparison != 0) return fxComparison;
            var fyComparison = this.Fy.CompareTo(other.Fy);
            if (fyComparison != 0) return fyComparison;
            var fzComparison = this.Fz.CompareTo(other.Fz);
            if (fzComparison != 0) return fzComparison;
            var mxComparison = this.Mx.CompareTo(other.Mx);
            if (mxComparison != 0) return mxComparison;
            var myComparison = this.My.CompareTo(other.My);
            if (myComparison != 0) return myComparison;
            var mzComparison = this.Mz.CompareTo(other.Mz);
            if (mzComparison != 0) return mzComparison;
            return this.Time.CompareTo(other.Time);
        }

        public bool Equals(ForceSampleV2 other)
        {
            if (Object.ReferenceEquals(null, other)) return false;
            if (Object.ReferenceEquals(this, other)) return true;
            // Uses all eight members, including CoP and Time, which are also the members hashed in
            // GetHashCode.
            return this.CoP.Equals(other.CoP) &&
                   this.Fx.Equals(other.Fx) &&
                   this.Fy.Equals(other.Fy) &&
                   this.Fz.Equals(other.Fz) &&
                   this.Mx.Equals(other.Mx) &&
                   this.My.Equals(other.My) &&
                   this.Mz.Equals(other.Mz) &&
                   this.Time.Equals(other.Time);
        }
        public override bool Equals(object obj)
        {
            if (Object.ReferenceEquals(null, obj)) return false;
            if (Object.ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so an instance of a derived type never equals
            // a ForceSampleV2.
            if (obj.GetType() != this.GetType()) return false;
            return this.Equals((ForceSampleV2)obj);
        }
        public override int GetHashCode()
        {
            // unchecked lets the multiply by 397 wrap on overflow instead of throwing in a checked
            // build. Equal samples produce the same hash because it combines the same members
            // Equals compares.
            unchecked
            {
                var hashCode = this.CoP.GetHashCode();
                hashCode = (hashCode * 397) ^ this.Fx.GetHashCode();
                hashCode = (hashCode * 397) ^ this.Fy.GetHashCode();
                hashCode = (hashCode * 397) ^ this.Fz.GetHashCode();
                hashCode = (hashCode * 397) ^ this.Mx.GetHashCode();
                hashCode = (hashCode * 397) ^ this.My.GetHashCode();
                hashCode = (hashCode * 397) ^ this.Mz.GetHashCode();
                hashCode = (hashCode * 397) ^ this.Time.GetHashCode();
                return hashCode;
            }
        }
        public static bool operator ==(ForceSampleV2 left, ForceSampleV2 right)
        {
            // Object.Equals returns true when both sides are null and false when only one is.
            // Otherwise it calls the overridden Equals(object).
            return Object.Equals(left, right);
        }
        public static bool operator !=(ForceSampleV2 left, ForceSampleV2 right)
        {
            return !Object.Equals(left, right);
        }
    }
}
