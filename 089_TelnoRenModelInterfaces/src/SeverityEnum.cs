namespace TelnoRen.Model.Interfaces;

public enum SeverityEnum
{
    /// <summary>
    /// Warning is declared first, so it is the default value.
    /// </summary>
    Warning,
    Error,
    // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
    Critical = Error,
    Info = 2,
};
