namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// None is the default value; KilogramsForce sets the threshold in force units.
/// </summary>
public enum PressureThresholdFilterTypeEnum
{
    None,
    KilogramsForce,
    // Names 110 Analysis/Pressure/PressureDataProcessor uses. ToString may print an alias.
    NoFilter = None,
    PressureThreshold = KilogramsForce,
}
