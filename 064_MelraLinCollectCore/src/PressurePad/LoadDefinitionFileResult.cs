namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// Uninitialized is the default value; DefinitionFileForOtherDevice means a model mismatch, not a
/// corrupt file.
/// </summary>
public enum LoadDefinitionFileResult
{
    Uninitialized,
    Success,
    FileNotFound,
    UnknownError,
    DeviceNotReady,
    NotSupported,
    NotLoaded,
    InvalidCalibrationFile,
    // The file seems to be for some other device, take an exact match of what model
    // they say it is, compared to which device is running this software.
    // Example: a Meteor4 trying to load a calibration file for a Meteor5.
    DefinitionFileForOtherDevice,
    // 077 Collect/PressurePadStreamerTakeDriven: a device that loads no definition file (alias).
    UnsupportedFile = NotSupported,
    // 071 Dialogs/SensorPlateConfiguration/PressurePadCalibrationVM's names (aliases).
    Exception = UnknownError,
    UnsupportedByDevice = NotSupported,
    ErrorParsingXml = InvalidCalibrationFile,
    FileForOtherDevice = DefinitionFileForOtherDevice,
}
