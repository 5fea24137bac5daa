/*
 * Represents a length as one double in meters, with factory methods and read-only views that
 * convert to and from centimeters and millimeters by powers of ten. Every arithmetic operator
 * builds a new value from the meter fields, so sums, scaling and ratios all work in meters.
 * Comparison, equality, hashing and ordering all compare that same double, but == and Equals treat
 * NaN differently.
 */
using System;
using System.Globalization;
using TelnoRen.Common.Interfaces;

namespace TelnoRen.Common.Units
{
    /// <summary>
    /// A length, kept in meters; centimeters and millimeters are views of the same value. For
    /// example FromCentimeters(150) has Meters 1.5 and Millimeters 1500.
    /// </summary>
    [Serializable]
    public struct SIDistance : ISIDistance, IComparable<SIDistance>, IEquatable<SIDistance>
    {
        /// <summary>
        /// The only state, so the default struct value holds 0 m, the same as Zero.
        /// </summary>
        private double _meters;

        private SIDistance(double meters)
        {
            _meters = meters;
        }

        public double Meters
        {
            get { return _meters; }
            // Stores any double unchecked, including NaN or infinity, and is the only way to
            // change a value after it is created.
            set { _meters = value; }
        }

        public double Centimeters
        {
            get { return _meters * 100D; }
        }

        public double Millimeters
        {
            get { return _meters * 1000D; }
        }

        public static SIDistance Zero
        {
            get { return new SIDistance(0); }
        }

        /// <summary>
        /// The most negative distance, a start value for a search of the largest one.
        /// </summary>
        public static SIDistance Min
        {
            get { return new SIDistance(double.MinValue); }
        }

        /// <summary>
        /// The largest distance, a start value for a search of the smallest one.
        /// </summary>
        public static SIDistance Max
        {
            get { return new SIDistance(double.MaxValue); }
        }

        public static SIDistance FromMeters(double meters)
        {
            return new SIDistance(meters);
        }

        public static SIDistance FromCentimeters(double centimeters)
        {
            // Divides by 100 to reach meters: 150 cm becomes 1.5 m.
            return new SIDistance(centimeters / 100D);
        }

        public static SIDistance FromMillimeters(double millimeters)
        {
            // Divides by 1000: 250 mm becomes 0.25 m.
            return new SIDistance(millimeters / 1000D);
        }

        public static SIDistance operator +(SIDistance left, SIDistance right)
        {
            // Follows double rules, so Max + Max overflows to positive infinity rather than
            // throwing.
            return new SIDistance(left._meters + right._meters);
        }

        public static SIDistance operator -(SIDistance left, SIDistance right)
        {
            return new SIDistance(left._meters - right._meters);
        }

        public static SIDistance operator -(SIDistance value)
        {
            return new SIDistance(-value._meters);
        }

        public static SIDistance operator *(SIDistance left, double right)
        {
            return new SIDistance(left._meters * right);
        }

        public static SIDistance operator *(double left, SIDistance right)
        {
            return new SIDistance(left * right._meters);
        }

        public static SIDistance operator /(SIDistance left, double right)
        {
            // A zero divisor does not throw: 1 m / 0 gives positive infinity.
            return new SIDistance(left._meters / right);
        }

        /// <summary>
        /// The ratio of two distances, a plain number: 1 m / 25 cm gives 4.
        /// </summary>
        public static double operator /(SIDistance left, SIDistance right)
        {
            // A zero divisor gives infinity, or NaN when both distances are zero.
            return left._meters / right._meters;
        }

        public static bool operator <(SIDistance left, SIDistance right)
        {
            // Uses double comparison, so every relational operator returns false when either side
            // is NaN.
            return left._meters < right._meters;
        }

        public static bool operator >(SIDistance left, SIDistance right)
        {
            return left._meters > right._meters;
        }

        public static bool operator <=(SIDistance left, SIDistance right)
        {
            return left._meters <= right._meters;
        }

        public static bool operator >=(SIDistance left, SIDistance right)
        {
            return left._meters >= right._meters;
        }

        public static bool operator ==(SIDistance left, SIDistance right)
        {
            // Uses double ==, so a NaN distance is not equal to itself here, while Equals treats
            // two NaN values as equal.
            return left._meters == right._meters;
        }

        public static bool operator !=(SIDistance left, SIDistance right)
        {
            return left._meters != right._meters;
        }

        public int CompareTo(SIDistance other)
        {
            // double.CompareTo ranks NaN below every number, so a sort puts NaN distances first.
            return _meters.CompareTo(other._meters);
        }

        public int CompareTo(ISIDistance other)
        {
            // Any distance ranks after null, as double.CompareTo ranks numbers after NaN.
            if (other == null) return 1;
            return _meters.CompareTo(other.Meters);
        }

        public bool Equals(SIDistance other)
        {
            return _meters.Equals(other._meters);
        }

        public override bool Equals(object obj)
        {
            return obj is SIDistance && Equals((SIDistance)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same double that Equals compares, so equal values get equal hashes.
            return _meters.GetHashCode();
        }

        public override string ToString()
        {
            // The invariant culture always writes '.' as the decimal separator, so 1.5 m gives
            // "1.5 m" in any locale.
            return _meters.ToString(CultureInfo.InvariantCulture) + " m";
        }
    }
}
