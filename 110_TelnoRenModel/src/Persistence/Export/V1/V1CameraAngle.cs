namespace TelnoRen.Model.Persistence.Export.V1;

/// <summary>
/// V1 CameraAngle enum - defaults to -1 for missing attributes
/// </summary>
public enum V1CameraAngle
{
    /// <summary>
    /// Numeric values are fixed by the stored format. Append new members rather than renumbering.
    /// </summary>
    Default = -1,
    FaceOn = 0,
    DownTheLine = 1,
    Overhead = 2,
    Behind = 3,
    Other = 4
}
