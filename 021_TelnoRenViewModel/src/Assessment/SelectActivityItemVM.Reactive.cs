// Implementation part of the [Reactive] partial properties of SelectActivityItemVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using ReactiveUI;
using MelraLin.MotionCatalyst.DomainModel;

namespace TelnoRen.ViewModel.Assessment;

partial class SelectActivityItemVM
{
    public partial ActivityGroupEnum Group { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool IsHelpButtonChecked { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
}
