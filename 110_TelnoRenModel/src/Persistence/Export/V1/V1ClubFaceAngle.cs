namespace TelnoRen.Model.Persistence.Export.V1;

/// <summary>
/// V1 ClubFaceAngle enum - defaults to -1 for missing attributes
/// </summary>
public enum V1ClubFaceAngle
{
    /// <summary>
    /// Numeric values are fixed by the stored format, with -1 marking an absent attribute.
    /// </summary>
    Default = -1,
    Open = 0,
    Square = 1,
    Closed = 2
}
