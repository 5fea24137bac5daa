/*
 * Holds two UnitsNet Length values. Every operator works on the meter values and builds its result
 * through the meter constructor, so results are in meters whatever units the operands were given
 * in. Equals and GetHashCode both use the same meter doubles, so equal values give equal hashes.
 */
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Types;

/// <summary>
/// A point or offset in a plane, with both coordinates as lengths. Equality compares the exact
/// values in meters.
/// </summary>
public readonly struct Length2d : IEquatable<Length2d>
{
    /// <summary>
    /// Each Length keeps the unit it was created with; ToString prints that unit.
    /// </summary>
    public Length2d(Length x, Length y)
    {
        X = x;
        Y = y;
    }

    /// <summary>
    /// Both coordinates in meters.
    /// </summary>
    public Length2d(double xMeters, double yMeters)
        : this(Length.FromMeters(xMeters), Length.FromMeters(yMeters))
    {
    }

    public Length X { get; }

    public Length Y { get; }

    /// <summary>Both coordinates in millimeters.</summary>
    public (double X, double Y) Millimeters => (X.Millimeters, Y.Millimeters);

    /// <summary>
    /// Built with the double constructor, so both coordinates are zero meters.
    /// </summary>
    public static Length2d Zero => new(0, 0);

    public static Length2d FromMeters(double x, double y) => new(x, y);

    /// <summary>
    /// For example, FromCentimeters(150, 20) holds 1.5 m and 0.2 m.
    /// </summary>
    public static Length2d FromCentimeters(double x, double y) => new(Length.FromCentimeters(x), Length.FromCentimeters(y));

    public static Length2d FromMillimeters(double x, double y) => new(Length.FromMillimeters(x), Length.FromMillimeters(y));

    /// <summary>
    /// Distance from the origin.
    /// </summary>
    public Length Length => Length.FromMeters(Math.Sqrt(X.Meters * X.Meters + Y.Meters * Y.Meters));

    /// <summary>
    /// For example, (10 mm, 0) + (0, 2 cm) gives (0.01 m, 0.02 m); ToString then prints meters, not
    /// millimeters.
    /// </summary>
    public static Length2d operator +(Length2d a, Length2d b) => new(a.X.Meters + b.X.Meters, a.Y.Meters + b.Y.Meters);

    public static Length2d operator -(Length2d a, Length2d b) => new(a.X.Meters - b.X.Meters, a.Y.Meters - b.Y.Meters);

    public static Length2d operator -(Length2d a) => new(-a.X.Meters, -a.Y.Meters);

    public static Length2d operator *(Length2d a, double factor) => new(a.X.Meters * factor, a.Y.Meters * factor);

    public static Length2d operator *(double factor, Length2d a) => a * factor;

    /// <summary>
    /// Division follows double rules: a divisor of 0 gives infinite or NaN coordinates and throws
    /// no exception.
    /// </summary>
    public static Length2d operator /(Length2d a, double divisor) => new(a.X.Meters / divisor, a.Y.Meters / divisor);

    public static bool operator ==(Length2d a, Length2d b) => a.Equals(b);

    public static bool operator !=(Length2d a, Length2d b) => !a.Equals(b);

    /// <summary>
    /// double.Equals treats NaN as equal to NaN, unlike ==, so a value with a NaN coordinate is
    /// still equal to itself.
    /// </summary>
    public bool Equals(Length2d other) => X.Meters.Equals(other.X.Meters) && Y.Meters.Equals(other.Y.Meters);

    public override bool Equals(object? obj) => obj is Length2d other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(X.Meters, Y.Meters);

    public override string ToString() => $"({X}, {Y})";
}
