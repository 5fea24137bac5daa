using MelraLin.Collect.Core.Calibration;

namespace MelraLin.Collect.PressurePad;

/// <summary>
/// Zero-level measurement for one pressure pad; the pressure pad calibration task makes a new one
/// for every run.
/// </summary>
public interface IPressurePadZeroSetHelper : IZeroSetHelper<PressurePadZeroFrame>
{
}
