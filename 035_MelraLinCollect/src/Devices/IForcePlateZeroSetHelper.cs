using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.ForcePlate;

namespace MelraLin.Collect.Devices;

/// <summary>
/// Zero-level measurement for one force plate; the force plate calibration task makes a new one for
/// every run.
/// </summary>
public interface IForcePlateZeroSetHelper : IZeroSetHelper<RawForceZeroFrame>
{
}
