// Implementation part of the [Reactive] partial properties of ActiveVideoCaptureSourcesViewVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using ReactiveUI;

namespace TelnoRen.ViewModel.Windows.DebugViewer.Hardware;

partial class ActiveVideoCaptureSourcesViewVM
{
    public partial bool IsActive { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
}
