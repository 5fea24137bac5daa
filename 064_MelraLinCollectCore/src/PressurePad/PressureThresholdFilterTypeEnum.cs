namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// None is the default value; KilogramsForce sets the threshold in force units.
/// </summary>
public enum PressureThresholdFilterTypeEnum
{
    None,
    KilogramsForce,
}
