// Implementation part of the [Reactive] partial properties of SensorPlateSettingsVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using System.Collections.Generic;
using ReactiveUI;

namespace TelnoRen.ViewModel.Settings.Hardware
{
    partial class SensorPlateSettingsVM
    {
        public partial IReadOnlyCollection<string> SensorPlateErrorMessages { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
        public partial bool NoSensorPlatesAvailable { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    }
}
