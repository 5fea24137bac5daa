using MelraLin.Utils.Math;

namespace TelnoRen.Model.Interfaces.Analysis.DataViews.AngularMomentum;

/// <summary>
/// Value type representing angular acceleration magnitude. Provides conversions to radians and
/// degrees per second squared. Used by the angular momentum pipeline.
/// </summary>
public struct AngularAcceleration
{
    /// <summary>
    /// The constructor is private, so every instance comes from FromRadiansPerSecondSquared or
    /// negation. A default struct value has zero in both properties.
    /// </summary>
    private AngularAcceleration(double radiansPerSecondSquared)
    {
        RadiansPerSecondSquared = radiansPerSecondSquared;
        // Both units are computed once here, so the two properties always describe the same value
        // and cost nothing to read.
        DegreesPerSecondSquared = radiansPerSecondSquared.ToDegrees();
    }

    /// <summary>
    /// Construct from radians per second squared.
    /// </summary>
    /// <param name="radiansPerSecondSquared">Angular acceleration in rad/s^2.</param>
    /// <returns>The <see cref="AngularAcceleration"/> instance.</returns>
    public static AngularAcceleration FromRadiansPerSecondSquared(double radiansPerSecondSquared) =>
        new(radiansPerSecondSquared);

    /// <summary>
    /// Angular acceleration in radians per second squared.
    /// </summary>
    public double RadiansPerSecondSquared { get; }

    /// <summary>
    /// Angular acceleration in degrees per second squared.
    /// </summary>
    public double DegreesPerSecondSquared { get; }

    /// <summary>
    /// Negation builds a new instance from the negated radians, so the degree value is recomputed
    /// rather than negated separately.
    /// </summary>
    public static AngularAcceleration operator -(AngularAcceleration val) => new(-val.RadiansPerSecondSquared);
}
