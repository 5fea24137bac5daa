// Implementation part of the [Reactive] partial properties of SkeletonDataVisualsVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using ReactiveUI;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;

partial class SkeletonDataVisualsVM
{
    public partial bool HasActiveDataVisuals { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
}
