using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using MelraLin.Collect.Core.SensorPlate;
using ReactiveUI;
using Splat;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using Unit = System.Reactive.Unit;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

/// <summary>
/// Simulated and take-driven hardware controls, together with the inventory of virtual force plates
/// and pressure pads.
/// </summary>
public interface IFakeHardwareSettingsDebugViewVM : IReactiveObject, INotifyPropertyChanged, INotifyPropertyChanging, IEnableLogger
{
    /// <summary>
    /// Sends a simulated shot through the fake hardware path.
    /// </summary>
    ICommand TriggerAndSendFakeShotCommand { get; }

    /// <summary>
    /// The take used when the take-based hardware system is enabled.
    /// </summary>
    TestTakeInfo SelectedTake { get; set; }
    bool EnableTakeBasedHardwareSystem { get; set; }
    ReadOnlyObservableCollection<TestTakeInfo> Takes { get; }

    /// <summary>
    /// The simulated system is switched on and off separately from the take-based system.
    /// </summary>
    bool EnableSimulatedHardwareSystem { get; set; }

    /// <summary>
    /// The simulated plate version is chosen from this list and stored in
    /// SelectedSimulatedSensorPlateVersions.
    /// </summary>
    ReadOnlyObservableCollection<Settings.Hardware.ISensorPlateVersionSelectorVM> AvailableSimulatedSensorPlateVersions { get; }
    Settings.Hardware.ISensorPlateVersionSelectorVM SelectedSimulatedSensorPlateVersions { get; set; }

    /// <summary>
    /// The camera count and the enable flag are separate settings, so a count can be kept while the
    /// cameras are off.
    /// </summary>
    int NumDebugCameras { get; set; }
    bool IsDebugCamerasEnabled { get; set; }

    /// <summary>
    /// The number of simulated stations sits next to the launch monitor simulation switch.
    /// </summary>
    int NumSimulatedStations { get; set; }
    bool EnableSimulatedLaunchMonitors { get; set; }

    /// <summary>
    /// One simulation mode view model for each force plate and each pressure pad.
    /// </summary>
    ReadOnlyObservableCollection<IForcePlateSimulationModeVM> ForcePlateSimulationVMs { get; }
    ReadOnlyObservableCollection<IPressurePadSimulationModeVM> PressurePadSimulationVMs { get; }

    /// <summary>
    /// LoadCommand raises LoadFileDialogEvent so the view can show the file picker; a view that
    /// does not subscribe gets no dialog.
    /// </summary>
    ICommand LoadCommand { get; }
    event EventHandler<OpenFileBrowserDialogEventArgs> LoadFileDialogEvent;

    #region Virtual Device Management

    /// <summary>
    /// List of currently configured virtual force plates.
    /// </summary>
    ReadOnlyObservableCollection<MelraLin.Collect.Core.ForcePlate.ForcePlateIdentifier> VirtualForcePlates { get; }

    /// <summary>
    /// List of currently configured virtual pressure pads.
    /// </summary>
    ReadOnlyObservableCollection<MelraLin.Collect.Core.PressurePad.PressurePadIdentifier> VirtualPressurePads { get; }

    /// <summary>
    /// List of available version enums for the dropdown.
    /// </summary>
    ReadOnlyObservableCollection<VirtualForcePlateVersionVM> AvailableVirtualForcePlateVersions { get; }
    /// <summary>
    /// The add commands use the selected version from these lists, so a selection is needed before
    /// adding.
    /// </summary>
    ReadOnlyObservableCollection<VirtualPressurePadVersionVM> AvailableVirtualPressurePadVersions { get; }

    /// <summary>
    /// Currently selected force plate version for add operation.
    /// </summary>
    VirtualForcePlateVersionVM SelectedVirtualForcePlateVersion { get; set; }

    /// <summary>
    /// Currently selected pressure pad version for add operation.
    /// </summary>
    VirtualPressurePadVersionVM SelectedVirtualPressurePadVersion { get; set; }

    /// <summary>
    /// Command to add virtual force plate with selected version.
    /// </summary>
    ICommand AddVirtualForcePlateCommand { get; }

    /// <summary>
    /// Command to remove a virtual force plate.
    /// </summary>
    ICommand RemoveVirtualForcePlateCommand { get; }

    /// <summary>
    /// Command to add virtual pressure pad with selected version.
    /// </summary>
    ICommand AddVirtualPressurePadCommand { get; }

    /// <summary>
    /// Command to remove a virtual pressure pad.
    /// </summary>
    ICommand RemoveVirtualPressurePadCommand { get; }

    /// <summary>
    /// Reset sim inventory.
    /// </summary>
    ReactiveCommand<Unit, Unit> ResetSimInventoryCommand { get; }

    #endregion
}
