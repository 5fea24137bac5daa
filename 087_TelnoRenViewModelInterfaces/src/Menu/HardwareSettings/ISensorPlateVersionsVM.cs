/*
 * Lists sensor plate versions as a read-only observable collection with one settable selected
 * entry; the view model is disposable.
 */
using System;
using System.Collections.ObjectModel;

namespace TelnoRen.ViewModel.Interfaces.Menu.HardwareSettings
{
    public interface ISensorPlateVersionsVM: IDisposable
    {
        ISensorPlateVersionSelectorVM SelectedSensorPlateVersion { get; set; }
        ReadOnlyObservableCollection<ISensorPlateVersionSelectorVM> SensorPlateVersions { get; }
    }
}
