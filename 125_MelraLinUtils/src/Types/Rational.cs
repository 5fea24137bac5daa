using System;
using System.Globalization;

namespace MelraLin.Utils.Types {
    /// <summary>
    /// A fraction kept as given (not reduced), as an aspect ratio, frame rate or time base. The
    /// default value is 0/0, which reads as "not set"; as a double it is NaN.
    /// </summary>
    public readonly struct Rational : IEquatable<Rational> {
        public Rational(int numerator, int denominator) {
            Numerator = numerator;
            Denominator = denominator;
        }

        /// <summary>
        /// Both parts must fit an int; a larger part throws OverflowException.
        /// </summary>
        public Rational(long numerator, long denominator)
            : this(checked((int)numerator), checked((int)denominator)) {
        }

        public int Numerator { get; }

        public int Denominator { get; }

        public static Rational One => new Rational(1, 1);

        public static Rational Zero => new Rational(0, 1);

        /// <summary>
        /// True for any fraction equal to one, such as 1/1 or 4/4.
        /// </summary>
        public bool IsOne => Denominator != 0 && Numerator == Denominator;

        /// <summary>
        /// Swaps numerator and denominator; a frame rate becomes a frame duration.
        /// </summary>
        public Rational Invert() => new Rational(Denominator, Numerator);

        public double ToDouble() => (double)Numerator / Denominator;

        public static explicit operator double(Rational r) => r.ToDouble();

        public static explicit operator float(Rational r) => (float)r.ToDouble();

        /// <summary>
        /// Equal parts, not equal values: 2/4 and 1/2 differ.
        /// </summary>
        public bool Equals(Rational other) => Numerator == other.Numerator && Denominator == other.Denominator;

        public override bool Equals(object obj) => obj is Rational other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Numerator, Denominator);

        public static bool operator ==(Rational left, Rational right) => left.Equals(right);

        public static bool operator !=(Rational left, Rational right) => !left.Equals(right);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}/{1}", Numerator, Denominator);
    }
}
