/*
 * Builds a sensor plate settings page for the designer: one version selector per entry in
 * MotionPlateSpecifications.AllKnownVersions with the first one selected, two sample devices, and
 * each capability flag set to true so the controls that depend on them show. The layout list, the
 * three selected devices and the configure command stay null, and Dispose does nothing.
 */
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Linq;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.ViewModel.Interfaces.DesignTime;

namespace TelnoRen.ViewModel.Interfaces.Menu.HardwareSettings
{
    public class SensorPlateSettingsDesignVM : ISensorPlateSettingsVM
    {
        public SensorPlateSettingsDesignVM()
        {
            // Select is lazy; the ObservableCollection constructor on the next line enumerates it
            // once and copies the selectors, so later reads of SensorPlateVersions create no new
            // ones.
            var sensorPlates = MotionPlateSpecifications.AllKnownVersions.Select(v => new SensorPlateVersionSelectorDesignVM(v));

            SensorPlateVersions = new ObservableCollection<ISensorPlateVersionSelectorVM>(sensorPlates);
            // FirstOrDefault gives null when no known version exists, leaving nothing selected
            // instead of throwing.
            SelectedSensorPlateVersion = SensorPlateVersions.FirstOrDefault();
            CurrentSensorPlateHasForceSensors = true;
            CurrentSensorPlateHasPressureSensors = true;
            CanConfigureSensorPlate = true;

            OnlyUseConfiguredDeviceLayouts = false;
            // Two sample entries for the device lists; neither is set as the selected single or
            // dual sensor.
            AllKnownSensors = new ObservableCollection<SensorPlateDeviceInfoVM>
            {
                new SensorPlateDeviceInfoVM("0223", "BrisaVo 4.2", "COM6", true, true),
                new SensorPlateDeviceInfoVM("ah340s23",  "Zebris", "COM6", true, true),
            };
        }

        public ObservableCollection<ISensorPlateVersionSelectorVM> SensorPlateVersions { get; private set; }
        public ISensorPlateVersionSelectorVM SelectedSensorPlateVersion { get; set; }
        public ICommand ConfigureSensorPlateCommand { get; private set; }

        public bool CurrentSensorPlateHasForceSensors { get; private set; }
        public bool CurrentSensorPlateHasPressureSensors { get; private set; }
        public bool CanConfigureSensorPlate { get; private set; }

        public bool OnlyUseConfiguredDeviceLayouts { get; set; }
        public ObservableCollection<SensorPlateDeviceInfoVM> AllKnownSensors { get; private set; }

        public SensorPlateDeviceInfoVM SelectedSingleSensor { get; set; }
        public SensorPlateDeviceInfoVM SelectedRightHandedDualSensor { get; set; }
        public SensorPlateDeviceInfoVM SelectedLeftHandedDualSensor { get; set; }

        public ObservableCollection<SensorPlateLayout> SensorPlateLayouts { get; private set; }
        public SensorPlateLayout SelectedSensorPlateLayout { get; set; }

        public void Dispose() { }
    }
}
