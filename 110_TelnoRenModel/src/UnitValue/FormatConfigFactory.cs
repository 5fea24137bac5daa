/*
 * Groups one builder object per quantity kind, so callers get angle, force, length, number,
 * percentage, speed, torque and angular-momentum format settings from one place. The same
 * GeneralSettings instance goes to every builder whose unit choice depends on the user's unit
 * system; the others are built without it.
 */
using System.Globalization;
using MotionCatalyst.Settings.Program;

namespace TelnoRen.Model.UnitValue;

public sealed class FormatConfigFactory
{
    /// <summary>
    /// Fallback culture that the builders use when a caller passes no culture.
    /// </summary>
    public static readonly CultureInfo DefaultCulture = new("en-US");

    public FormatConfigFactory(GeneralSettings generalSettings)
    {
        Angle = new FormatConfigAngle();
        Force = new FormatConfigForce(generalSettings);
        Length = new FormatConfigLength(generalSettings);
        Numbers = new FormatConfigNumbers();
        Percentage = new FormatConfigPercentage();
        Speed = new FormatConfigSpeed(generalSettings);
        Torque = new FormatConfigTorque(generalSettings);
        AngularMomentum = new FormatConfigAngularMomentum(generalSettings);
    }

    public FormatConfigAngle Angle { get; }
    public FormatConfigAngularMomentum AngularMomentum { get; }
    public FormatConfigForce Force { get; }
    public FormatConfigLength Length { get; }
    public FormatConfigNumbers Numbers { get; }
    public FormatConfigPercentage Percentage { get; }
    public FormatConfigSpeed Speed { get; }
    public FormatConfigTorque Torque { get; }
}
