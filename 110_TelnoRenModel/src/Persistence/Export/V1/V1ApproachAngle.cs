namespace TelnoRen.Model.Persistence.Export.V1;

/// <summary>
/// V1 ApproachAngle enum - defaults to -1 for missing attributes
/// </summary>
public enum V1ApproachAngle
{
    /// <summary>
    /// Values are stored numbers, and -1 marks an absent attribute. Renumbering changes how
    /// existing files read.
    /// </summary>
    Default = -1,
    Downward = 0,
    Parallel = 1,
    Upward = 2
}
