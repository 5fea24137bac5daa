/*
 * Design-time fake hardware debug view with two sample test takes, take-based hardware enabled,
 * restart flagged as required and one simulated sensor plate version preselected. The four
 * shot-trigger commands are never assigned and stay null.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using System.Linq;

namespace TelnoRen.ViewModel.Design.DebugViewer;

public class FakeHardwareSettingsDebugViewDesignVM : ReactiveObject, IFakeHardwareSettingsDebugViewVM
{
    public int NumDebugCameras { get; set; } = 2;
    public bool IsDebugCamerasEnabled { get; set; } = true;
    public ICommand TrigBriteTixProStudioShotCommand { get; }

    /// <summary>
    /// Builds two takes with placeholder paths; constructing a FileInfo only records a path, so no
    /// file has to exist.
    /// </summary>
    private readonly ReadOnlyObservableCollection<TestTakeInfo> _takes
        = new ReadOnlyObservableCollection<TestTakeInfo>(
            new ObservableCollection<TestTakeInfo>
            {
                new TestTakeInfo(1,"test", TestTakeSwingType.DTLFaceOnView,new System.IO.FileInfo("file path")),
                new TestTakeInfo(2,"test2", TestTakeSwingType.DTLFaceOnView,new System.IO.FileInfo("file path 2"))
            }
        );

    public TestTakeInfo SelectedTake { get; set; }
    public ReadOnlyObservableCollection<TestTakeInfo> Takes => _takes;
    public bool EnableTakeBasedHardwareSystem { get; set; }
    public bool EnableSimulatedHardwareSystem { get; set; }
    public bool IsRestartRequired { get; }
    public ICommand TrigGaldaRioShotCommand { get; }
    public ICommand TrigBriteTixTruGolfE6ShotCommand { get; }
    public ICommand TrigForesightSimulatorShotCommand { get; }
    public ReadOnlyObservableCollection<ISensorPlateVersionSelectorVM> AvailableSimulatedSensorPlateVersions { get; }
    public ISensorPlateVersionSelectorVM SelectedSimulatedSensorPlateVersions { get; set; }
    public bool EnableSimulatedLaunchMonitors { get; set; }

    public FakeHardwareSettingsDebugViewDesignVM()
    {
        EnableTakeBasedHardwareSystem = true;
        // IsRestartRequired is get-only, so the constructor is the only place it can be set.
        IsRestartRequired = true;
        AvailableSimulatedSensorPlateVersions = new ReadOnlyObservableCollection<ISensorPlateVersionSelectorVM>
            (new ObservableCollection<ISensorPlateVersionSelectorVM>()
            {
                new SensorPlateVersionSelectorDesignVM(new SensorPlateVersion04_MotionPlate4())
            });
        // First() throws on an empty sequence; the collection built just above holds exactly one
        // selector, so it picks that one.
        SelectedSimulatedSensorPlateVersions = AvailableSimulatedSensorPlateVersions.First();
    }
}
