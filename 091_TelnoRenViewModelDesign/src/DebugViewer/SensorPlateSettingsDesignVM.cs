/*
 * Gives a design-time sensor plate settings view model: the constructor wraps every known sensor
 * plate version in a design selector and makes the first one the current selection.
 */
using System.Collections.ObjectModel;
using MelraLin.Collect.Core.SensorPlate.Versions;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Menu.HardwareSettings;
using System.Linq;

namespace TelnoRen.ViewModel.Design.DebugViewer
{
    public class SensorPlateSettingsDesignVM: ISensorPlateSettingsVM
    {
        public SensorPlateSettingsDesignVM()
        {
            // Select is lazy here; the ObservableCollection constructor on the next line
            // enumerates it once.
            var l = MelraLin.Collect.Core.SensorPlate.Versions.SensorPlateVersions.AllKnownVersions.Select(v => new SensorPlateVersionSelectorDesignVM(v));
            SensorPlateVersions = new ObservableCollection<ISensorPlateVersionSelectorVM>(l);
            // If no versions are known, FirstOrDefault leaves the selection null.
            SelectedSensorPlateVersion = SensorPlateVersions.FirstOrDefault();
        }
        public ObservableCollection<ISensorPlateVersionSelectorVM> SensorPlateVersions { get; }
        public ISensorPlateVersionSelectorVM SelectedSensorPlateVersion { get; set; }

        public void Dispose()
        {
        }
    }
}
