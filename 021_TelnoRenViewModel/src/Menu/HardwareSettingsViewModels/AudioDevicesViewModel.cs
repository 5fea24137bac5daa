/*
 * Builds the audio-input settings view. It enumerates the DirectSound capture devices once at
 * construction and exposes them as a list. A selection then takes effect in this order: the live
 * audio device is switched, the choice is stored in the MicMonitor settings, and the settings are
 * saved. It also subscribes to the hardware devices' audio-change event, so each newly assigned
 * audio model refreshes its connectivity.
 */
using System.Collections.Generic;
using Microsoft.DirectX.DirectSound;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Model.Data;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings.Hardware;

namespace TelnoRen.ViewModel.Menu.HardwareSettingsViewModels
{
    public class AudioDevicesViewModel: ViewModelBase
    {
        private readonly List<DeviceInformation?> _captureDevices;
        private readonly HardwareSettings _settings;
        private readonly HardwareDevices _hardwareDevices;

        private string _audioGroupBoxHeader;

        public AudioDevicesViewModel(HardwareSettings settings, HardwareDevices hardwareDevices)
        {
            _settings = settings;
            _hardwareDevices = hardwareDevices;
            // The handler is static and uses only the new model. The subscription is not removed
            // anywhere in this class, so the HardwareDevices object keeps a reference to this view
            // model.
            _hardwareDevices.AudioDeviceChanged += HardwareDevices_AudioDeviceChanged;
            _selectedDevice = _settings.MicMonitor.Device;

            // In design mode no enumeration runs, so CaptureDevices stays null.
            if(!InDesignMode)
            {
                _selectedDevice = _settings.MicMonitor.Device;
                _captureDevices = new List<DeviceInformation?>();
                var captureDevices = new CaptureDevicesCollection();

                foreach (DeviceInformation? device in captureDevices)
                {
                    _captureDevices.Add(device);
                }
            }

            _audioGroupBoxHeader = "Audio inputs";
        }

        private static void HardwareDevices_AudioDeviceChanged(IAudioDeviceModel oldModel, IAudioDeviceModel newDevice)
        {
            newDevice.UpdateConnectivity();
        }

        public List<DeviceInformation?> CaptureDevices
        {
            get { return _captureDevices; }
        }

        private DeviceInformation? _selectedDevice;
        public DeviceInformation? SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                // value.Value throws InvalidOperationException on a null selection before the
                // field or the settings change. Because the device is switched first, an exception
                // from SetDevice leaves the field and the saved settings untouched.
                _hardwareDevices.AudioDevice.SetDevice(value.Value);
                _selectedDevice = value;
                _settings.MicMonitor.Device = value;
                _settings.Save();
            }
        }

        public string AudioGroupBoxHeader
        {
            get { return _audioGroupBoxHeader; }
            set
            {
                _audioGroupBoxHeader = value;
                OnPropertyChanged("AudioGroupBoxHeader");
            }
        }
    }
}
