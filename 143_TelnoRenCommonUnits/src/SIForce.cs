/*
 * Holds one force as a double in newtons inside an immutable value type. The factories convert
 * into newtons once, every operator and comparison then works on that one field, and Kilograms
 * converts back on read. The kilogram conversion uses SIUnits.StandardGravity, the same factor
 * SIUnits.ToUnit applies between kilograms and newtons, so both paths agree.
 */
using System;
using System.Globalization;

namespace TelnoRen.Common.Units
{
    /// <summary>
    /// A force, kept in newtons. Kilograms is the same force as kilogram-force, the weight of
    /// that mass under standard gravity (1 kg = 9.80665 N).
    /// </summary>
    [Serializable]
    public struct SIForce : IComparable<SIForce>, IEquatable<SIForce>
    {
        /// <summary>
        /// This is the only state and every member reads it, so the struct's default value is a
        /// zero force.
        /// </summary>
        private readonly double _newtons;

        private SIForce(double newtons)
        {
            _newtons = newtons;
        }

        public double Newtons
        {
            get { return _newtons; }
        }

        public double Kilograms
        {
            // Divides by standard gravity, so 19.6133 N reads back as 2 kg, up to floating-point
            // rounding.
            get { return _newtons / SIUnits.StandardGravity; }
        }

        public static SIForce Zero
        {
            get { return new SIForce(0); }
        }

        public static SIForce FromNewtons(double newtons)
        {
            return new SIForce(newtons);
        }

        public static SIForce FromKilograms(double kilograms)
        {
            // Multiplies by standard gravity, so 2 kg becomes 19.6133 N.
            return new SIForce(kilograms * SIUnits.StandardGravity);
        }

        public static SIForce operator +(SIForce left, SIForce right)
        {
            return new SIForce(left._newtons + right._newtons);
        }

        public static SIForce operator -(SIForce left, SIForce right)
        {
            return new SIForce(left._newtons - right._newtons);
        }

        public static SIForce operator -(SIForce value)
        {
            return new SIForce(-value._newtons);
        }

        public static SIForce operator *(SIForce left, double right)
        {
            return new SIForce(left._newtons * right);
        }

        public static SIForce operator *(double left, SIForce right)
        {
            return new SIForce(left * right._newtons);
        }

        public static SIForce operator /(SIForce left, double right)
        {
            // This is plain double division, so dividing by zero gives infinity, or NaN for a zero
            // force, instead of throwing.
            return new SIForce(left._newtons / right);
        }

        public static bool operator <(SIForce left, SIForce right)
        {
            return left._newtons < right._newtons;
        }

        public static bool operator >(SIForce left, SIForce right)
        {
            return left._newtons > right._newtons;
        }

        public static bool operator ==(SIForce left, SIForce right)
        {
            // Uses double ==, under which NaN never equals itself, while Equals uses
            // double.Equals, under which it does.
            return left._newtons == right._newtons;
        }

        public static bool operator !=(SIForce left, SIForce right)
        {
            return left._newtons != right._newtons;
        }

        public int CompareTo(SIForce other)
        {
            // double.CompareTo sorts NaN below every other value, which gives a total order for
            // sorting.
            return _newtons.CompareTo(other._newtons);
        }

        public bool Equals(SIForce other)
        {
            return _newtons.Equals(other._newtons);
        }

        public override bool Equals(object obj)
        {
            return obj is SIForce && Equals((SIForce)obj);
        }

        public override int GetHashCode()
        {
            return _newtons.GetHashCode();
        }

        public override string ToString()
        {
            // Invariant culture keeps the decimal point a dot in every locale, so 12.5 N prints as
            // "12.5 N".
            return _newtons.ToString(CultureInfo.InvariantCulture) + " N";
        }
    }
}
