/*
 * Holds one mass as a double in kilograms inside an immutable value type, and every operator,
 * comparison and equality works on that one field. Besides comparing with another SIMass, it
 * compares with any ISIMass through that interface's Kilograms, so masses of different types can
 * be ordered together.
 */
using System;
using System.Globalization;
using TelnoRen.Common.Interfaces;

namespace TelnoRen.Common.Units
{
    /// <summary>
    /// A mass, kept in kilograms.
    /// </summary>
    [Serializable]
    public struct SIMass : ISIMass, IComparable<SIMass>, IEquatable<SIMass>
    {
        /// <summary>
        /// This is the only state, so the struct's default value is a mass of zero kilograms.
        /// </summary>
        private readonly double _kilograms;

        private SIMass(double kilograms)
        {
            _kilograms = kilograms;
        }

        public double Kilograms
        {
            get { return _kilograms; }
        }

        public static SIMass FromKilograms(double kilograms)
        {
            return new SIMass(kilograms);
        }

        public static SIMass operator +(SIMass left, SIMass right)
        {
            return new SIMass(left._kilograms + right._kilograms);
        }

        public static SIMass operator -(SIMass left, SIMass right)
        {
            return new SIMass(left._kilograms - right._kilograms);
        }

        public static SIMass operator -(SIMass value)
        {
            return new SIMass(-value._kilograms);
        }

        public static SIMass operator *(SIMass left, double right)
        {
            return new SIMass(left._kilograms * right);
        }

        public static SIMass operator *(double left, SIMass right)
        {
            return new SIMass(left * right._kilograms);
        }

        public static SIMass operator /(SIMass left, double right)
        {
            // This is plain double division, so dividing by zero gives infinity, or NaN for a zero
            // mass, without throwing.
            return new SIMass(left._kilograms / right);
        }

        public static bool operator <(SIMass left, SIMass right)
        {
            return left._kilograms < right._kilograms;
        }

        public static bool operator >(SIMass left, SIMass right)
        {
            return left._kilograms > right._kilograms;
        }

        public static bool operator <=(SIMass left, SIMass right)
        {
            // With a NaN on either side, this operator and <, > and >= all return false.
            return left._kilograms <= right._kilograms;
        }

        public static bool operator >=(SIMass left, SIMass right)
        {
            return left._kilograms >= right._kilograms;
        }

        public static bool operator ==(SIMass left, SIMass right)
        {
            // double == treats NaN as unequal to itself, while Equals uses double.Equals, which
            // treats two NaNs as equal.
            return left._kilograms == right._kilograms;
        }

        public static bool operator !=(SIMass left, SIMass right)
        {
            return left._kilograms != right._kilograms;
        }

        public int CompareTo(SIMass other)
        {
            // double.CompareTo places NaN below every number, so sorting stays consistent even
            // where the comparison operators return false.
            return _kilograms.CompareTo(other._kilograms);
        }

        public int CompareTo(ISIMass other)
        {
            // A null mass sorts before any mass, so this one compares as greater.
            if (other == null) return 1;
            return _kilograms.CompareTo(other.Kilograms);
        }

        public bool Equals(SIMass other)
        {
            return _kilograms.Equals(other._kilograms);
        }

        public override bool Equals(object obj)
        {
            return obj is SIMass && Equals((SIMass)obj);
        }

        public override int GetHashCode()
        {
            return _kilograms.GetHashCode();
        }

        public override string ToString()
        {
            // Invariant culture keeps a dot as the decimal point, so 3.5 kg prints as "3.5 kg".
            return _kilograms.ToString(CultureInfo.InvariantCulture) + " kg";
        }
    }
}
