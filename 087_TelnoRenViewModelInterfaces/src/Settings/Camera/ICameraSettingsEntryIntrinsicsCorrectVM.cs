/*
 * Exposes intrinsic correction: enable and grid flags, read-only calibration status, a nullable
 * calibration date with a string form, and a reset command.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

public interface ICameraSettingsEntryIntrinsicsCorrectVM
{
    bool ShowGrid { get; set; }
    bool Enable { get; set; }
    bool IsCalibrating { get; }
    bool HasCalibration { get; }
    DateTime? CalibrationDate { get; }
    string CalibrationDateString { get; }
    ICommand ResetToDefaultsCommand { get; }
}
