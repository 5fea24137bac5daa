/*
 * Holds one torque as a double in newton-meters inside an immutable value type, and arithmetic,
 * comparison and equality all work on that one field. Ordering goes through the ISITorque
 * interface and reads the other side's Newtonmeters, while equality and hashing use the field
 * directly.
 */
using System;
using System.Globalization;
using TelnoRen.Common.Interfaces;

namespace TelnoRen.Common.Units
{
    /// <summary>
    /// A torque, kept in newton-meters.
    /// </summary>
    [Serializable]
    public struct SITorque : ISITorque, IEquatable<SITorque>
    {
        /// <summary>
        /// This is the only state, so the default value is a torque of zero newton-meters.
        /// </summary>
        private readonly double _newtonmeters;

        private SITorque(double newtonmeters)
        {
            _newtonmeters = newtonmeters;
        }

        /// <summary>
        /// The unit a torque value carries in data, so readings can be checked with
        /// SIUnits.IsCompatible before they are turned into a torque.
        /// </summary>
        public static SIUnitTypes Unit
        {
            // SIUnits groups this unit with no other, so only a reading already in newton-meters
            // passes IsCompatible against it.
            get { return SIUnitTypes.NewtonMeter; }
        }

        public double Newtonmeters
        {
            get { return _newtonmeters; }
        }

        public static SITorque FromNewtonmeters(double newtonmeters)
        {
            return new SITorque(newtonmeters);
        }

        public static SITorque operator +(SITorque left, SITorque right)
        {
            return new SITorque(left._newtonmeters + right._newtonmeters);
        }

        public static SITorque operator -(SITorque left, SITorque right)
        {
            return new SITorque(left._newtonmeters - right._newtonmeters);
        }

        public static SITorque operator -(SITorque value)
        {
            return new SITorque(-value._newtonmeters);
        }

        public static bool operator <(SITorque left, SITorque right)
        {
            return left._newtonmeters < right._newtonmeters;
        }

        public static bool operator >(SITorque left, SITorque right)
        {
            return left._newtonmeters > right._newtonmeters;
        }

        public static bool operator ==(SITorque left, SITorque right)
        {
            // double == treats NaN as unequal to itself, whereas Equals uses double.Equals, which
            // treats two NaNs as equal.
            return left._newtonmeters == right._newtonmeters;
        }

        public static bool operator !=(SITorque left, SITorque right)
        {
            return left._newtonmeters != right._newtonmeters;
        }

        public int CompareTo(ISITorque other)
        {
            // A null torque sorts first, so any torque compares as greater than it.
            if (other == null) return 1;
            // double.CompareTo places NaN below every number.
            return _newtonmeters.CompareTo(other.Newtonmeters);
        }

        public bool Equals(SITorque other)
        {
            return _newtonmeters.Equals(other._newtonmeters);
        }

        public override bool Equals(object obj)
        {
            return obj is SITorque && Equals((SITorque)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same field that Equals compares, so equal torques share a hash code.
            return _newtonmeters.GetHashCode();
        }

        public override string ToString()
        {
            // Invariant culture keeps a dot as the decimal point, so 4.2 Nm prints as "4.2 Nm".
            return _newtonmeters.ToString(CultureInfo.InvariantCulture) + " Nm";
        }
    }
}
