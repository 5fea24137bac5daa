namespace TelnoRen.Model.Hardware.DeviceLayout;

/// <summary>
/// Defines how a device anchor should be positioned relative to plates.
/// </summary>
public enum AnchorTypeEnum
{
    /// <summary>
    /// Anchor positioned between plates (normal for single force plates, ball detector).
    /// </summary>
    Between,

    /// <summary>
    /// Anchor positioned at the front plate (e.g., launch monitor aligned with target plate).
    /// </summary>
    FrontPlate,

    /// <summary>
    /// Anchor positioned at the back plate (e.g., launch monitor aligned with hitting plate).
    /// </summary>
    BackPlate
}
