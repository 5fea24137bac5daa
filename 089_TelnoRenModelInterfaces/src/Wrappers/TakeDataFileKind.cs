namespace TelnoRen.Model.Interfaces.Wrappers;

/// <summary>
/// Discriminates force-plate vs pressure-pad take data slots, for any
/// consumer that needs to address a specific per-channel data slot on an
/// <see cref="ITakeWithData"/>.
/// </summary>
public enum TakeDataFileKind
{
    /// <summary>Force-plate samples.</summary>
    ForcePlate = 0,

    /// <summary>Pressure-pad samples.</summary>
    PressurePad = 1,

    // Names 110 Wrappers/TakeWithDataExtensions uses; ToString may print an alias.
    ForceData = ForcePlate,

    PressureData = PressurePad,
}
