using MelraLin.Collect.Core.PressurePad;

namespace MelraLin.Collect.BrisaVo;

/// <summary>
/// A calibration (definition) file names plate serials the device does not have.
/// </summary>
public sealed class DefinitionFileForOtherDeviceException : Exception
{
    public DefinitionFileForOtherDeviceException(DefinitionFileMismatch mismatch)
        : base(mismatch == null
            ? "The definition file is for another device."
            : $"The definition file is for serials {string.Join(", ", mismatch.FileSerials)}, the device has {string.Join(", ", mismatch.DeviceSerials)}.")
    {
        Mismatch = mismatch ?? throw new ArgumentNullException(nameof(mismatch));
    }

    public DefinitionFileMismatch Mismatch { get; }
}
