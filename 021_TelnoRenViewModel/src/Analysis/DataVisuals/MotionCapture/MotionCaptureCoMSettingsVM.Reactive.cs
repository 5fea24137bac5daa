// Implementation part of the [Reactive] partial properties of MotionCaptureCoMSettingsVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using ReactiveUI;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;

partial class MotionCaptureCoMSettingsVM
{
    public partial bool IsSettingsVisible { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool IsStudentGenderVisible { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool IsStudentWeightVisible { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial string StudentWeightUnit { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
}
