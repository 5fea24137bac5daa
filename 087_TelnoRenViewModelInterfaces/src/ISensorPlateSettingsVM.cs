/*
 * Contract for the sensor plate settings view model. It drives autodetection, then asks the user
 * to keep or discard the detected device, and exposes read-only flags that decide which headings,
 * buttons, messages and lists the view shows. It also carries version selection, the detected
 * devices and validation error messages.
 */
using TelnoRen.ViewModel.Interfaces.Menu.HardwareSettings;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface ISensorPlateSettingsVM : IDisposable
    {
        /// <summary>
        /// Autodetect comes first, and then SensorPlateDeviceDetectedAskApproval signals that
        /// either Keep or Discard is expected.
        /// </summary>
        ICommand AutodetectSensorPlateDeviceCommand { get; }
        ICommand DiscardAutodetectedSensorPlateDeviceCommand { get; }
        ICommand KeepAutodetectedSensorPlateDeviceCommand { get; }

        bool SensorPlateDeviceDetectedAskApproval { get; }
        string MultiplateMessage { get; }
        bool SensorPlateChangeInProgress { get; }
        ISensorPlateVersionsVM SensorPlateVersions { get; }
        bool ShowMultiplateButtons { get; }
        bool ShowNoSensorPlatesDetected { get; }
        bool ShowSensorPlateHeading { get; }
        bool UseManualPlateSelector { get; }
        bool ShowDevices { get; }

        ReadOnlyObservableCollection<ISensorPlateDeviceVM> SensorPlateDevices { get; }

        /// <summary>
        /// Pairs with ShowSensorPlateSelectionValidError, which decides whether these messages
        /// appear.
        /// </summary>
        string[] SensorPlateValidationErrorMessages { get; }
        bool ShowSensorPlateSelectionValidError { get; }
        bool ShowSelectDifferentSetup { get; }
    }
}
