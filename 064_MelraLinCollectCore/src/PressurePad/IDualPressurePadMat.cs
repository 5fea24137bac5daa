using UnitsNet;

namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// Dual pressure pad versions that have an additional dimension of gap between the pads.
/// </summary>
public interface IDualPressurePadMat : IDualCombinedPressurePadVersion
{
    /// <summary>
    /// Upper limit for the user-adjustable gap between the two mats.
    /// </summary>
    Length MaximumGap { get; }
}
