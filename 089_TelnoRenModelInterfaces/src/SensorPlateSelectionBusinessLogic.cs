using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;

namespace TelnoRen.Model.Interfaces;

public static class SensorPlateSelectionBusinessLogic
{
    /// <summary>
    /// A device that is neither a pressure pad nor a force plate throws ArgumentOutOfRangeException
    /// instead of returning false.
    /// </summary>
    public static bool ValidateSinglePlateForCalibration(IDataDeviceModel device)
    {
        return device switch
        {
            IPressurePadDevice => false, // pressure pads always support per-plate calibration
            IForcePlateDevice => true,   // force plates always support Single-plate calibration
            _ => throw new ArgumentOutOfRangeException(nameof(device))
        };
    }
}
