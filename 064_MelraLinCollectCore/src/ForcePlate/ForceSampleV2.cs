/*
 * Holds one immutable force-plate reading: three forces, three moments, a centre-of-pressure point
 * and a timestamp. WithTime returns a copy with a new timestamp instead of changing this one.
 * ToForceSample turns the six force and moment values into a plain double array and leaves CoP
 * out. Equality, hashing and ordering compare field values.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;

namespace MelraLin.Collect.Core.ForcePlate
{
	public class ForceSampleV2 : MelraLin.MotionCatalyst.DomainModel.Types.ITimeSample<ForceSampleV2>,
		IComparable<ForceSampleV2>, IEquatable<ForceSampleV2>
	{

		public readonly Force Fx, Fy, Fz;
		public readonly Torque Mx, My, Mz;
		public readonly Length2d CoP;

		/// <summary>
		/// Leaves every field at its struct default and Time at TimeSpan.Zero, which is how Zero is
		/// built.
		/// </summary>
		public ForceSampleV2()
		{
		}
		
		public ForceSampleV2(Force fx, Force fy, Force fz, Torque mx, Torque my, Torque mz, 
			Length2d cop, TimeSpan time) : this()
		{
			Fx = fx;
			Fy = fy;
			Fz = fz;
			Mx = mx;
			My = my;
			Mz = mz;
			CoP = cop;
			Time = time;
		}

		public static ForceSampleV2 Zero { get; } = new ForceSampleV2();

		public virtual TimeSpan Time { get; }

		public ForceSample ToForceSample()
		{
			// Forces are given in newtons and moments in newton-metres, in the order they are
			// paired with V2Indices.AllChannels.
			return new ForceSample(ForcePlateDataChannels.V2Indices.AllChannels,
				new double[] { Fx.Newtons, Fy.Newtons, Fz.Newtons, Mx.NewtonMeters, My.NewtonMeters, Mz.NewtonMeters }, Time);
		}

		public override string ToString()
		{
			return $"[[Fx: {Fx}], [Fy: {Fy}], [Fz: {Fz}], [Mx: {Mx}], [My: {My}], [Mz: {Mz}], [CoP {CoP}]";
		}

		public ForceSampleV2 WithTime(TimeSpan newTime)
		{
			return new ForceSampleV2(Fx, Fy, Fz, Mx, My, Mz, CoP, newTime);
		}


		/// <summary>
		/// Orders by Fx, then Fy, Fz, Mx, My and Mz, and last by Time; a later field counts only
		/// when all earlier ones tie, and CoP takes no part. A null other sorts first.
		/// </summary>
		public int CompareTo(ForceSampleV2 other)
		{
			if (ReferenceEquals(this, other)) return 0;
			if (ReferenceEquals(null, other)) return 1;

			var fxComparison = Fx.CompareTo(other.Fx);

			if (fxComparison != 0) return fxComparison;

			var fyComparison = Fy.CompareTo(other.Fy);

			if (fyComparison != 0) return fyComparison;

			var fzComparison = Fz.CompareTo(other.Fz);

			if (fzComparison != 0) return fzComparison;

			var mxComparison = Mx.CompareTo(other.Mx);

			if (mxComparison != 0) return mxComparison;

			var myComparison = My.CompareTo(other.My);

			if (myComparison != 0) return myComparison;

			var mzComparison = Mz.CompareTo(other.Mz);

			if (mzComparison != 0) return mzComparison;

			return Time.CompareTo(other.Time);
		}

		public bool Equals(ForceSampleV2 other)
		{
			if (ReferenceEquals(null, other)) return false;
			if (ReferenceEquals(this, other)) return true;
			return CoP.Equals(other.CoP) && Fx.Equals(other.Fx) && Fy.Equals(other.Fy) && Fz.Equals(other.Fz) && Mx.Equals(other.Mx) && My.Equals(other.My) && Mz.Equals(other.Mz) && Time.Equals(other.Time);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// The runtime types must match exactly, so a subclass instance never equals a
			// ForceSampleV2.
			if (obj.GetType() != GetType()) return false;
			return Equals((ForceSampleV2) obj);
		}
		public override int GetHashCode()
		{
			// Hashes the same eight fields that Equals compares; unchecked lets the multiplication
			// wrap on overflow.
			unchecked
			{
				var hashCode = CoP.GetHashCode();

				hashCode = (hashCode * 397) ^ Fx.GetHashCode();
				hashCode = (hashCode * 397) ^ Fy.GetHashCode();
				hashCode = (hashCode * 397) ^ Fz.GetHashCode();
				hashCode = (hashCode * 397) ^ Mx.GetHashCode();
				hashCode = (hashCode * 397) ^ My.GetHashCode();
				hashCode = (hashCode * 397) ^ Mz.GetHashCode();
				hashCode = (hashCode * 397) ^ Time.GetHashCode();

				return hashCode;
			}
		}
		public static bool operator ==(ForceSampleV2 left, ForceSampleV2 right)
		{
			// The static object.Equals is true for two nulls and false for one, and otherwise
			// calls the overridden Equals.
			return Equals(left, right);
		}
		public static bool operator !=(ForceSampleV2 left, ForceSampleV2 right)
		{
			return !Equals(left, right);
		}
	}
}
