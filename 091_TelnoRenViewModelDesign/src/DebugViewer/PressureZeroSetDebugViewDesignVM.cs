/*
 * Gives the pressure zero-set debug view a preset configuration: no pads, automatic baseline
 * capture over 2 seconds, and manual-config fields at preset values or their defaults. All six
 * commands run empty actions and the two summary texts are constant, so changing a setting alters
 * nothing else.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace TelnoRen.ViewModel.Design.DebugViewer;

public sealed class PressureZeroSetDebugViewDesignVM : IPressureZeroSetDebugViewVM
{
    /// <summary>
    /// No reference to the backing ObservableCollection is kept, so the device list stays empty and
    /// SelectedPressurePadDevice, which starts null, can only be set from outside.
    /// </summary>
    public ReadOnlyObservableCollection<IPressurePadDevice> PressurePadDevices { get; } =
        new(new ObservableCollection<IPressurePadDevice>());
    public IPressurePadDevice? SelectedPressurePadDevice { get; set; }
    public BaselineCaptureMode SelectedBaselineType { get; set; } = BaselineCaptureMode.Auto;
    public double BaselineDurationSeconds { get; set; } = 2.0;

    public ICommand CaptureBaselineCommand { get; } = ReactiveCommand.Create(() => { });

    public bool UseManualConfig { get; set; }
    public BaselineCalculationMethod CalculationMethod { get; set; }
    public bool AllowNegativeCorrection { get; set; }
    /// <summary>
    /// Unset numeric fields default to zero, CalculationMethod to its enum's default member and the
    /// flags to false; only this threshold and UnloadedSensorRangeThreshold start non-zero.
    /// </summary>
    public double StabilityThreshold { get; set; } = 0.2;
    public double BaselineOffset { get; set; }
    public int MinSamplesOverride { get; set; }
    public double UnloadedSensorRangeThreshold { get; set; } = 5.0;
    public ICommand CaptureManualBaselineCommand { get; } = ReactiveCommand.Create(() => { });
    public ICommand ClearBaselineCommand { get; } = ReactiveCommand.Create(() => { });
    public ICommand LoadDefaultManualConfigCommand { get; } = ReactiveCommand.Create(() => { });
    public ICommand LoadAggressivePresetCommand { get; } = ReactiveCommand.Create(() => { });
    public ICommand LoadVeryAggressivePresetCommand { get; } = ReactiveCommand.Create(() => { });
    public string ConfigSummary { get; } = "Design-time: Using standard configuration";
    public string ConfigAnalysis { get; } = "Design-time: Configuration analysis not available";

    public void Dispose()
    {
    }
}
