/*
 * Design-time list of every known sensor plate version, each wrapped in a selector design model,
 * with the first preselected.
 */
using System.Collections.ObjectModel;
using System.Linq;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Menu.HardwareSettings;

namespace TelnoRen.ViewModel.Design.DebugViewer;

public class SensorPlateVersionsDesignVM : ISensorPlateVersionsVM
{
    public ReadOnlyObservableCollection<ISensorPlateVersionSelectorVM> SensorPlateVersions { get; }
    
    public ISensorPlateVersionSelectorVM SelectedSensorPlateVersion { get; set; }
    
    public SensorPlateVersionsDesignVM()
    {
        // Select is lazy; the ObservableCollection constructor enumerates it once, creating one
        // selector per known version.
        var items = MelraLin.Collect.Core.SensorPlate.Versions.SensorPlateVersions.AllKnownVersions.Select(v =>
        {
            return new SensorPlateVersionSelectorDesignVM(v);
        });
        SensorPlateVersions = new ReadOnlyObservableCollection<ISensorPlateVersionSelectorVM>
            (new ObservableCollection<ISensorPlateVersionSelectorVM>(items));
        // FirstOrDefault leaves the selection null instead of throwing when no versions are known.
        SelectedSensorPlateVersion = SensorPlateVersions.FirstOrDefault();
    }

    public void Dispose()
    {
    }
}
