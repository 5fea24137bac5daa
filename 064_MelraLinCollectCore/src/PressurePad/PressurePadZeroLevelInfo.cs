using MelraLin.Collect.Core.Calibration;
using TelnoRen.Collect.HardwareVersions;

namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// Zero-level record for one pressure pad that keeps the zero frame itself, keyed by string
/// identifier and device type.
/// </summary>
public sealed class PressurePadZeroLevelInfo : ZeroLevelInfo<PressurePadZeroFrame, string, PressurePadDeviceType>
{
    public PressurePadZeroLevelInfo() { }

    /// <summary>
    /// Copies identifier and type out of the device id; deviceId must not be null.
    /// </summary>
    public PressurePadZeroLevelInfo(DateTime lastEditedUtc, PressurePadZeroFrame zeroData, IHardwareDeviceIdentifier<string, PressurePadDeviceType> deviceId)
        : base(lastEditedUtc, zeroData, deviceId.Identifier, deviceId.Type)
    {
    }
}
