// Implementation part of the [Reactive] partial properties of ChangeStudentViewPortStatusPanelVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using ReactiveUI;

namespace TelnoRen.ViewModel.Analysis;

partial class ChangeStudentViewPortStatusPanelVM
{
    public partial bool ShowChangeUserSelector { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool ShowChangeStudent { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool ShowAvailableStudentsList { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
}
