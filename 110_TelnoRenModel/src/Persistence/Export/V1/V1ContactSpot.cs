namespace TelnoRen.Model.Persistence.Export.V1;

/// <summary>
/// V1 ContactSpot enum - defaults to -1 for missing attributes
/// </summary>
public enum V1ContactSpot
{
    /// <summary>
    /// Numeric values are fixed by the stored format, with -1 marking an absent attribute.
    /// </summary>
    Default = -1,
    Toe = 0,
    Heel = 1,
    Centered = 2,
    Top = 3,
    Bottom = 4
}
