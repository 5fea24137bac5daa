namespace TelnoRen.Model.Interfaces;

public enum SeverityEnum
{
    /// <summary>
    /// Warning is declared first, so it is the default value.
    /// </summary>
    Warning,
    Error
};
