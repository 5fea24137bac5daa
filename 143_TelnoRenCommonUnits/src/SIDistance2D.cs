/*
 * Represents a two-dimensional distance as two doubles in meters, and each operator acts on both
 * axes separately. The per-axis SIDistance values and the WPF Point views in meters, centimeters
 * or millimeters convert on every read and write, so the two stored meter values are the only
 * state. ToString and Parse share one fixed culture, so text that one writes the other reads.
 * Equality, hashing and the Euclidean length all use the meter fields.
 */
using System;
using System.Globalization;
using System.Windows;

namespace TelnoRen.Common.Units
{
    /// <summary>
    /// A two-dimensional distance (a position or a size), kept in meters per axis. The text form
    /// is "x,y" in meters with '.' as the decimal separator, e.g. "0.5,1.25".
    /// </summary>
    [Serializable]
    public struct SIDistance2D : IEquatable<SIDistance2D>
    {
        /// <summary>
        /// Meters along the horizontal axis. The default struct value is (0, 0), which is what Zero
        /// returns.
        /// </summary>
        private double _metersX;
        private double _metersY;

        /// <summary>
        /// A fixed "en-us" culture keeps '.' as the decimal separator, so the comma in the text
        /// form only separates the two fields.
        /// </summary>
        private static readonly CultureInfo _culture = CultureInfo.CreateSpecificCulture("en-us");

        private SIDistance2D(double xMeters, double yMeters)
        {
            _metersX = xMeters;
            _metersY = yMeters;
        }

        public SIDistance2D(SIDistance x, SIDistance y) : this(x.Meters, y.Meters)
        {
        }

        public SIDistance X
        {
            get { return SIDistance.FromMeters(_metersX); }
            // Stores only the meters of the given distance and leaves the Y axis unchanged.
            set { _metersX = value.Meters; }
        }

        public SIDistance Y
        {
            get { return SIDistance.FromMeters(_metersY); }
            set { _metersY = value.Meters; }
        }

        /// <summary>
        /// Length of the vector from the origin: (3 m, 4 m) gives 5 m.
        /// </summary>
        public SIDistance Distance
        {
            // The squares are not scaled, so a component above about 1.3e154 m overflows the sum
            // and gives an infinite length.
            get { return SIDistance.FromMeters(Math.Sqrt(_metersX * _metersX + _metersY * _metersY)); }
        }

        public Point Meters
        {
            // Returns a new Point on each read, so changing the returned Point leaves this value
            // as it was; assign a whole Point to the setter instead.
            get { return new Point(_metersX, _metersY); }
            set
            {
                _metersX = value.X;
                _metersY = value.Y;
            }
        }

        public Point Centimeters
        {
            get { return new Point(_metersX * 100D, _metersY * 100D); }
            set
            {
                // Divides each axis by 100: a Point of (50, 125) stores 0.5 m and 1.25 m.
                _metersX = value.X / 100D;
                _metersY = value.Y / 100D;
            }
        }

        public Point Millimeters
        {
            get { return new Point(_metersX * 1000D, _metersY * 1000D); }
            set
            {
                // Divides each axis by 1000: (500, 1250) also stores 0.5 m and 1.25 m.
                _metersX = value.X / 1000D;
                _metersY = value.Y / 1000D;
            }
        }

        public static SIDistance2D Zero
        {
            get { return new SIDistance2D(); }
        }

        public static SIDistance2D FromMeters(double xMeters, double yMeters)
        {
            return new SIDistance2D(xMeters, yMeters);
        }

        public static SIDistance2D FromCentimeters(double xCentimeters, double yCentimeters)
        {
            return new SIDistance2D(xCentimeters / 100D, yCentimeters / 100D);
        }

        public static SIDistance2D FromMillimeters(double xMillimeters, double yMillimeters)
        {
            return new SIDistance2D(xMillimeters / 1000D, yMillimeters / 1000D);
        }

        /// <summary>
        /// Straight-line distance between two points: (0,0) and (3 m,4 m) give 5 m.
        /// </summary>
        public static SIDistance GetDistance(SIDistance2D a, SIDistance2D b)
        {
            return (a - b).Distance;
        }

        /// <summary>
        /// Reads the "x,y" form written by ToString; anything but exactly two numbers throws a
        /// FormatException.
        /// </summary>
        public static SIDistance2D Parse(string text)
        {
            if (text == null) throw new ArgumentNullException("text");
            // Splitting on the comma works only because the culture's decimal separator is '.'. A
            // number written with a thousands separator adds a field and is rejected.
            string[] fields = text.Split(',');
            if (fields.Length != 2) throw new FormatException("Expected \"x,y\" in meters but got \"" + text + "\".");
            // NumberStyles.Float allows surrounding white space, a sign and an exponent, so "
            // -0.5, 1e-3" parses. A malformed number makes double.Parse throw FormatException.
            double x = double.Parse(fields[0], NumberStyles.Float, _culture);
            double y = double.Parse(fields[1], NumberStyles.Float, _culture);
            return new SIDistance2D(x, y);
        }

        public static SIDistance2D operator +(SIDistance2D left, SIDistance2D right)
        {
            return new SIDistance2D(left._metersX + right._metersX, left._metersY + right._metersY);
        }

        public static SIDistance2D operator -(SIDistance2D left, SIDistance2D right)
        {
            return new SIDistance2D(left._metersX - right._metersX, left._metersY - right._metersY);
        }

        public static SIDistance2D operator -(SIDistance2D value)
        {
            return new SIDistance2D(-value._metersX, -value._metersY);
        }

        public static SIDistance2D operator *(double left, SIDistance2D right)
        {
            return new SIDistance2D(left * right._metersX, left * right._metersY);
        }

        public static SIDistance2D operator *(SIDistance2D left, double right)
        {
            return new SIDistance2D(left._metersX * right, left._metersY * right);
        }

        public static SIDistance2D operator /(SIDistance2D left, double right)
        {
            return new SIDistance2D(left._metersX / right, left._metersY / right);
        }

        public static bool operator ==(SIDistance2D left, SIDistance2D right)
        {
            // As in SIDistance, == uses double == and so never matches a NaN axis, while Equals
            // counts NaN as equal to NaN.
            return left._metersX == right._metersX && left._metersY == right._metersY;
        }

        public static bool operator !=(SIDistance2D left, SIDistance2D right)
        {
            return !(left == right);
        }

        public bool Equals(SIDistance2D other)
        {
            return _metersX.Equals(other._metersX) && _metersY.Equals(other._metersY);
        }

        public override bool Equals(object obj)
        {
            return obj is SIDistance2D && Equals((SIDistance2D)obj);
        }

        public override int GetHashCode()
        {
            // Multiplication binds before XOR, so X's hash is scaled by 397 first. Swapped axes
            // such as (1,2) and (2,1) therefore do not simply XOR to the same value.
            return _metersX.GetHashCode() * 397 ^ _metersY.GetHashCode();
        }

        public override string ToString()
        {
            // Writes both meter values with '.' decimals and a bare comma between them: (-2 m, 3
            // m) gives "-2,3", which Parse reads back.
            return string.Format(_culture, "{0},{1}", _metersX, _metersY);
        }
    }
}
