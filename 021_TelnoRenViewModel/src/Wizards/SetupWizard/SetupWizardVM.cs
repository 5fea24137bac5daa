/*
 * Builds the setup wizard's four pages from shared settings and device models. Registration uses
 * the general and mail settings, and launch monitor setup uses its settings plus the USB and
 * hardware launch monitor models. Microphone setup uses the audio device list, and camera setup
 * uses the full settings with licensing and video sources. The pages are created once in the
 * constructor and exposed as settable properties.
 */
using TelnoRen.Licensing;
using TelnoRen.Model.Audio;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Collect.Video;
using TelnoRen.Utilities.SystemEnvironment;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.SetupWizard;
using TelnoRen.ViewModel.Menu.CameraSettingsViewModels;

namespace TelnoRen.ViewModel.Wizards.SetupWizard
{
    public class SetupWizardVM : ViewModelBase, ISetupWizardVM
    {
        private readonly UsbDeviceModel _usbDeviceModel;
        private readonly HardwareDeviceModel _hardwareDeviceModel;

        public IRegisterUserVM RegisterUser { get; set; }
        public ISetupLaunchMonitorVM SetupLaunchMonitor { get; set; }
        public ISetupMicrophoneVM SetupMicrophone { get; set; }
        public ICameraSettingsVM SetupCameras { get; set; }

        public SetupWizardVM(SettingsModel settingsModel, LicenseService licenseService,
                             VideoSourceManagementService videoSourceManagmentService, UsbDeviceModel usbDeviceModel,
                             HardwareDeviceModel hardwareDeviceModel, AudioDevicesModel audioDevicesModel)
        {
            _usbDeviceModel = usbDeviceModel;
            _hardwareDeviceModel = hardwareDeviceModel;

            // Each page receives only the settings sections it needs, except the camera page,
            // which gets the whole settings model.
            RegisterUser = new RegisterUserVM(settingsModel.General, settingsModel.Mail);
            SetupLaunchMonitor = new SetupLaunchMonitorVM(settingsModel.Hardware.LaunchMonitor, _usbDeviceModel,
                                                          hardwareDeviceModel.LaunchMonitor);
            SetupMicrophone = new SetupMicrophoneVM(audioDevicesModel);
            SetupCameras = new CameraSettingsVM(settingsModel, licenseService, videoSourceManagmentService);
        }
    }
}
