// Implementation part of the [Reactive] partial properties of SensorPlateLayoutSettingsBaseVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using ReactiveUI;

namespace TelnoRen.ViewModel.Settings.Hardware;

partial class SensorPlateLayoutSettingsBaseVM
{
    public partial string UnitMetricLabel { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
}
