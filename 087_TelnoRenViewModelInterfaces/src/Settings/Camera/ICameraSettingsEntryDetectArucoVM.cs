/*
 * Configures ArUco marker detection: an enable flag, six drawing toggles for markers, marker ids,
 * extra info, calibration points, calibration ids and coverage, start and stop calibration
 * commands, and read-only calibration error and coverage.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// The ReactiveUI and Splat bases make each implementation a reactive, logging object that must
/// also be disposed.
/// </summary>
public interface ICameraSettingsEntryDetectArucoVM : ReactiveUI.IReactiveObject, System.ComponentModel.INotifyPropertyChanged, System.ComponentModel.INotifyPropertyChanging, Splat.IEnableLogger, IDisposable
{
    bool Enable { get; set; }

    bool DrawMarkers { get; set; }
    bool DrawMarkerIds { get; set; }
    bool DrawExtraInfo { get; set; }

    bool DrawCalibrationPoints { get; set; }
    bool DrawCalibrationIds { get; set; }

    bool DrawCoverage { get; set; }

    ICommand StartCalibrationCommand { get; }
    ICommand StopCalibrationCommand { get; }

    string CurrentCalibrationError { get; }
    double CurrentCoverage { get; }
}
