/*
 * Describes a disposable view model that offers an observable list of sensor plate version
 * selectors and a settable selected version.
 */
using System;
using System.Collections.ObjectModel;

namespace TelnoRen.ViewModel.Interfaces.Menu.HardwareSettings
{
    public interface ISensorPlateSettingsVM : IDisposable
    {
        ISensorPlateVersionSelectorVM SelectedSensorPlateVersion { get; set; }
        
        ObservableCollection<ISensorPlateVersionSelectorVM> SensorPlateVersions { get; }
    }
}
