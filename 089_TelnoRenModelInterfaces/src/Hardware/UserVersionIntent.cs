namespace TelnoRen.Model.Interfaces.Hardware;

/// <summary>
/// Records why a sensor plate version was set. It tells a user's pick apart from an explicit "none"
/// and from a change made by code.
/// </summary>
public enum UserVersionIntent
{
    SelectVersion,
    ExplicitNone,
    Programmatic
}
