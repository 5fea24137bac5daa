// Implementation part of the [Reactive] partial properties of SensorPlateLayoutSettingsLiveVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Settings.Hardware
{
   partial class SensorPlateLayoutSettingsLiveVM
   {
      public partial IDeviceLayoutSelectorVM[] DeviceLayouts { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
      public partial bool ShowLayoutSelector { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
      public partial bool ShowGapLabel { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
      public partial IDeviceLayoutSelectorVM SelectedDeviceLayout { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
   }
}
