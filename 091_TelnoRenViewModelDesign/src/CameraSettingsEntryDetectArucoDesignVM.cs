/*
 * Declares an ArUco-detection settings view model made of plain auto-properties: draw flags and
 * Enable start false, commands and error text null, and coverage zero.
 */
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Design;

/// <summary>
/// ReactiveObject is inherited, but the auto-properties never call RaiseAndSetIfChanged, so later
/// assignments raise no change notifications.
/// </summary>
public sealed class CameraSettingsEntryDetectArucoDesignVM : ReactiveObject, ICameraSettingsEntryDetectArucoVM
{
   public bool Enable { get; set; }
   public bool DrawMarkers { get; set; }
   public bool DrawMarkerIds { get; set; }
   public bool DrawExtraInfo { get; set; }
   public bool DrawCalibrationPoints { get; set; }
   public bool DrawCalibrationIds { get; set; }
   public bool DrawCoverage { get; set; }
   public ICommand StartCalibrationCommand { get; set; }
   public ICommand StopCalibrationCommand { get; set; }
   public string CurrentCalibrationError { get; set; }
   public double CurrentCoverage { get; set; }
   public void Dispose() { }
}
