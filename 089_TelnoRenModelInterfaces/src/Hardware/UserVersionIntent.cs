namespace TelnoRen.Model.Interfaces.Hardware;

/// <summary>
/// Records why a sensor plate version was set. It tells a user's pick apart from an explicit "none"
/// and from a change made by code.
/// </summary>
public enum UserVersionIntent
{
    SelectVersion,
    ExplicitNone,
    Programmatic,
    // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
    Configured = SelectVersion,
    NoSensorPlate = ExplicitNone,
}
