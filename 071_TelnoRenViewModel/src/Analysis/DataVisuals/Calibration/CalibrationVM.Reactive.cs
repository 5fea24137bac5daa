// Implementation part of the [Reactive] partial properties of CalibrationVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using ReactiveUI;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.Calibration;

partial class CalibrationVM
{
    public partial bool HasViewPortAData { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool HasViewPortBData { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
}
