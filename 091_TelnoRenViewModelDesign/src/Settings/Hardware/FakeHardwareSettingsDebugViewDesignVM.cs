/*
 * Supplies a fake-hardware debug settings view model whose values are all fixed when the object is
 * built. Property initializers run first and set the camera and station counts, three force plate
 * rows, one pressure pad row and a command that does nothing. The constructor then fills the take
 * list, the sensor plate version list and its selection, and empty virtual device lists. Each list
 * is a ReadOnlyObservableCollection over an ObservableCollection that nothing else keeps, so its
 * contents cannot change after construction. Setters are plain auto-properties, so assigning them
 * raises no PropertyChanged notification.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Windows.Input;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using ReactiveUI;
using TelnoRen.Model.Hardware.ForcePlate;
using TelnoRen.Model.Hardware.PressurePad.Simulation;
using MotionCatalyst.Settings.Hardware;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using ISensorPlateVersionSelectorVM = TelnoRen.ViewModel.Interfaces.Settings.Hardware.ISensorPlateVersionSelectorVM;

namespace TelnoRen.ViewModel.Design.Settings.Hardware
{
   public sealed class FakeHardwareSettingsDebugViewDesignVM : ReactiveObject, IFakeHardwareSettingsDebugViewVM
   {
      private readonly ReadOnlyObservableCollection<TestTakeInfo> _takes;

      public FakeHardwareSettingsDebugViewDesignVM()
      {
         // IsRestartRequired is get-only, so this constructor is the only place it can be set.
         // Take-based hardware is switched on, while simulated hardware and simulated launch
         // monitors stay false.
         this.EnableTakeBasedHardwareSystem = true;
         this.IsRestartRequired = true;
         // FileInfo only records the given path and does not need the file to exist, so these two
         // takes build without touching the disk.
         this._takes = new ReadOnlyObservableCollection<TestTakeInfo>(new ObservableCollection<TestTakeInfo>
         {
            new TestTakeInfo(1, "test", TestTakeSwingType.Normal, new FileInfo("file path")),
            new TestTakeInfo(2, "test2", TestTakeSwingType.Normal, new FileInfo("file path 2"))
         });
         this.AvailableSimulatedSensorPlateVersions = new ReadOnlyObservableCollection<ISensorPlateVersionSelectorVM>(new ObservableCollection<ISensorPlateVersionSelectorVM>
         {
            new SensorPlateVersionSelectorDesignVM(new SensorPlateVersion04_MotionPlate4())
         });
         // First() throws on an empty sequence, so this must follow the assignment above that
         // gives the list its one entry. The selection is that same instance, so a bound selector
         // can find it by reference.
         this.SelectedSimulatedSensorPlateVersions = this.AvailableSimulatedSensorPlateVersions.First();
         this.VirtualForcePlates = new ReadOnlyObservableCollection<ForcePlateIdentifier>(new ObservableCollection<ForcePlateIdentifier>());
         this.VirtualPressurePads = new ReadOnlyObservableCollection<PressurePadIdentifier>(new ObservableCollection<PressurePadIdentifier>());
         this.AvailableVirtualForcePlateVersions = new ReadOnlyObservableCollection<VirtualForcePlateVersionVM>(new ObservableCollection<VirtualForcePlateVersionVM>());
         this.AvailableVirtualPressurePadVersions = new ReadOnlyObservableCollection<VirtualPressurePadVersionVM>(new ObservableCollection<VirtualPressurePadVersionVM>());
      }

      public int NumDebugCameras { get; set; } = 2;
      public bool IsDebugCamerasEnabled { get; set; } = true;
      public int NumSimulatedStations { get; set; } = 1;
      public ICommand TrigBriteTixProStudioShotCommand { get; }
      public TestTakeInfo SelectedTake { get; set; }
      public ReadOnlyObservableCollection<TestTakeInfo> Takes => this._takes;
      public bool EnableTakeBasedHardwareSystem { get; set; }
      public bool EnableSimulatedHardwareSystem { get; set; }
      public bool IsRestartRequired { get; }
      public ICommand TrigGaldaRioShotCommand { get; }
      public ICommand TriggerAndSendFakeShotCommand { get; }
      public ICommand TrigForesightSimulatorShotCommand { get; }
      /// <summary>
      /// Three plates with three modes give each row a different set of visible controls. By the
      /// rules in ForcePlateSimulationModeDesignVM, plate 0 in StaticStanding shows mass and centre
      /// of pressure, while NoLoad and Random on plates 1 and 2 show none of the parameter groups.
      /// </summary>
      public ReadOnlyObservableCollection<IForcePlateSimulationModeVM> ForcePlateSimulationVMs { get; } = new ReadOnlyObservableCollection<IForcePlateSimulationModeVM>(new ObservableCollection<IForcePlateSimulationModeVM>
      {
         new ForcePlateSimulationModeDesignVM(0, "Plate 0", ForcePlateSimulationMode.StaticStanding),
         new ForcePlateSimulationModeDesignVM(1, "Plate 1", ForcePlateSimulationMode.NoLoad),
         new ForcePlateSimulationModeDesignVM(2, "Plate 2", ForcePlateSimulationMode.Random),
      });
      /// <summary>
      /// BothFeet is the one pressure pad mode that turns on both the foot and the stance controls.
      /// </summary>
      public ReadOnlyObservableCollection<IPressurePadSimulationModeVM> PressurePadSimulationVMs { get; } = new ReadOnlyObservableCollection<IPressurePadSimulationModeVM>(new ObservableCollection<IPressurePadSimulationModeVM>
      {
         new PressurePadSimulationModeDesignVM(0, "Pad 0", PressurePadSimulationMode.BothFeet),
      });
      public ReadOnlyObservableCollection<ISensorPlateVersionSelectorVM> AvailableSimulatedSensorPlateVersions { get; }
      public ISensorPlateVersionSelectorVM SelectedSimulatedSensorPlateVersions { get; set; }
      public bool EnableSimulatedLaunchMonitors { get; set; }
      public ICommand LoadCommand { get; set; }
      public event EventHandler<OpenFileBrowserDialogEventArgs> LoadFileDialogEvent;
      /// <summary>
      /// The command runs an empty action, so executing it completes without changing any
      /// inventory.
      /// </summary>
      public ReactiveCommand<Unit, Unit> ResetSimInventoryCommand { get; } = ReactiveCommand.Create(() => { });

      public ReadOnlyObservableCollection<ForcePlateIdentifier> VirtualForcePlates { get; }
      public ReadOnlyObservableCollection<PressurePadIdentifier> VirtualPressurePads { get; }
      public ReadOnlyObservableCollection<VirtualForcePlateVersionVM> AvailableVirtualForcePlateVersions { get; }
      public ReadOnlyObservableCollection<VirtualPressurePadVersionVM> AvailableVirtualPressurePadVersions { get; }
      public VirtualForcePlateVersionVM SelectedVirtualForcePlateVersion { get; set; }
      public VirtualPressurePadVersionVM SelectedVirtualPressurePadVersion { get; set; }
      public ICommand AddVirtualForcePlateCommand { get; }
      public ICommand RemoveVirtualForcePlateCommand { get; }
      public ICommand AddVirtualPressurePadCommand { get; }
      public ICommand RemoveVirtualPressurePadCommand { get; }
   }
}
