namespace TelnoRen.Model.Persistence.Export.V1;

/// <summary>
/// V1 ClubPath enum - defaults to -1 for missing attributes
/// </summary>
public enum V1ClubPath
{
    /// <summary>
    /// Numeric values are fixed by the stored format, with -1 marking an absent attribute.
    /// </summary>
    Default = -1,
    InsideOut = 0,
    OnLine = 1,
    OutsideIn = 2
}
