// Implementation part of the [Reactive] partial properties of SeriesGraphFilterVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using ReactiveUI;

namespace TelnoRen.ViewModel.Analysis.DataBoxes
{
    partial class SeriesGraphFilterVM
    {
        public partial bool IsEnabled { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    }
}
