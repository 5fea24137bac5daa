// Implementation part of the [Reactive] partial properties of HardwareSettingsDebugViewVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace TelnoRen.ViewModel.Windows.DebugViewer.Hardware
{
    partial class HardwareSettingsDebugViewVM
    {
        public partial IForcePlateDebugSettingsVM SelectedForcePlate { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
        public partial IPressurePlateDebugSettingsVM SelectedPressurePlate { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    }
}
