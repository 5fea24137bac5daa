using MelraLin.Collect.Core.PressurePad.Versions;
using UnitsNet;

namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// Dual pressure pad versions that have an additional dimension of gap between the pads.
/// </summary>
public interface IDualCombinedPressurePadVersion : IDualPressurePadVersion
{
    /// <summary>
    /// Fixed gap between the two pads, shadowing the gap declared on the dual sensor plate version.
    /// </summary>
    Length InternalGap { get; }
}
