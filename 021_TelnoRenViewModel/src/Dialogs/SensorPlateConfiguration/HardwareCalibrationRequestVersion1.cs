namespace TelnoRen.ViewModel.Dialogs.SensorPlateConfiguration;

/// <summary>Object sent to the online service when requesting a calibration file from it.</summary>
public sealed class HardwareCalibrationRequestVersion1
{
    /// <summary>The type of hardware to request a calibration file for.</summary>
    public readonly HardwareType HardwareType;

    /// <summary>The version of the hardware to request a calibration file for.</summary>
    public readonly int HardwareVersion;

    /// <summary>The version of the request. Should always be '1'.</summary>
    public readonly int RequestVersion = 1;

    /// <summary>All the serial numbers, seperated by exclamation marks.</summary>
    public readonly string ExclamationMarkSeparatedSerialNumbers;

    /// <summary>Initializes a new instance of the <see cref="HardwareCalibrationRequestVersion1"/> class.</summary>
    /// <param name="hardwareType">Hardware to request calibration information for.</param>
    /// <param name="hardwareVersion">Version of the hardware.</param>
    /// <param name="serialNumbers">Serial-numbers of the hardware.</param>
    public HardwareCalibrationRequestVersion1(HardwareType hardwareType, int hardwareVersion, params string[] serialNumbers)
    {
        // Public readonly fields rather than properties carry the request data; RequestVersion is
        // always 1 from its initializer.
        HardwareType = hardwareType;
        HardwareVersion = hardwareVersion;
        // Serial numbers are joined with '!', so {"A1","B2"} becomes "A1!B2" and a single serial
        // has no separator; an empty array gives an empty string and a null array throws.
        ExclamationMarkSeparatedSerialNumbers = string.Join("!", serialNumbers);
    }
}
