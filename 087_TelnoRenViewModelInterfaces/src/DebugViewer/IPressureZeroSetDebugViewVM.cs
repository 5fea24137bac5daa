/*
 * Baseline debug panel for pressure pads. A device is picked from a read-only list, and a capture
 * mode and a duration in seconds are chosen. Commands then capture, capture manually or clear the
 * baseline. A manual configuration block adds a calculation method and tuning numbers, with
 * commands that load presets. Read-only summary and analysis text sit at the end, and the panel is
 * disposable.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface IPressureZeroSetDebugViewVM : IDisposable
{
    ReadOnlyObservableCollection<IPressurePadDevice> PressurePadDevices { get; }
    IPressurePadDevice SelectedPressurePadDevice { get; set; }

    BaselineCaptureMode SelectedBaselineType { get; set; }
    double BaselineDurationSeconds { get; set; }

    ICommand CaptureBaselineCommand { get; }
    ICommand CaptureManualBaselineCommand { get; }
    ICommand ClearBaselineCommand { get; }

    bool UseManualConfig { get; set; }
    BaselineCalculationMethod CalculationMethod { get; set; }
    double StabilityThreshold { get; set; }
    bool AllowNegativeCorrection { get; set; }
    double BaselineOffset { get; set; }
    int MinSamplesOverride { get; set; }
    double UnloadedSensorRangeThreshold { get; set; }

    ICommand LoadDefaultManualConfigCommand { get; }
    ICommand LoadAggressivePresetCommand { get; }
    ICommand LoadVeryAggressivePresetCommand { get; }

    string ConfigSummary { get; }
    string ConfigAnalysis { get; }
}
