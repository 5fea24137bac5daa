// Implementation part of the [Reactive] partial properties of DataBoxShaftFittingVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using ReactiveUI;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs
{
    partial class DataBoxShaftFittingVM
    {
        public partial bool BookmarksShowSetButton { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    }
}
