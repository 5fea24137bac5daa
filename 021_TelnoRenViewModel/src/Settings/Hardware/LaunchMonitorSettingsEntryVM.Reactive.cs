// Implementation part of the [Reactive] partial properties of LaunchMonitorSettingsEntryVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using ReactiveUI;

namespace TelnoRen.ViewModel.Settings.Hardware;

partial class LaunchMonitorSettingsEntryVM
{
    public partial bool IsSelectable { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool IsVisible { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
}
