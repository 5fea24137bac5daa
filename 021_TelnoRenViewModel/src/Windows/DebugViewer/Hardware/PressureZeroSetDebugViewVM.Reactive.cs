// Implementation part of the [Reactive] partial properties of PressureZeroSetDebugViewVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using ReactiveUI;

namespace TelnoRen.ViewModel.Windows.DebugViewer.Hardware;

partial class PressureZeroSetDebugViewVM
{
    /// <summary>
    /// Null is an accepted value and, like any other change of device, raises PropertyChanged.
    /// </summary>
    public partial IPressurePadDevice? SelectedPressurePadDevice { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    /// <summary>
    /// The two enum selections are plain values. Setting the same enum member again raises nothing.
    /// </summary>
    public partial BaselineCaptureMode SelectedBaselineType { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    /// <summary>
    /// Doubles use default equality, under which NaN equals NaN. Repeatedly assigning NaN therefore
    /// raises only once.
    /// </summary>
    public partial double BaselineDurationSeconds { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    /// <summary>
    /// This flag is public like the rest of these properties, so the view can bind any of them
    /// two-way.
    /// </summary>
    public partial bool UseManualConfig { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial BaselineCalculationMethod CalculationMethod { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial double StabilityThreshold { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool AllowNegativeCorrection { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial double BaselineOffset { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    /// <summary>
    /// MinSamplesOverride is the only int setting; the other numeric settings are doubles.
    /// </summary>
    public partial int MinSamplesOverride { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial double UnloadedSensorRangeThreshold { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
}
