/*
 * Declares the setup wizard as settable step view models. Its camera step is typed
 * ICameraSettingsVM, not ISetupCamerasVM.
 */
using TelnoRen.ViewModel.Interfaces.Settings;

namespace TelnoRen.ViewModel.Interfaces.SetupWizard;

public interface ISetupWizardVM
{
    IRegisterUserVM RegisterUser { get; set; }
    ISetupLaunchMonitorVM SetupLaunchMonitor { get; set; }
    ISetupMicrophoneVM SetupMicrophone { get; set; }
    ICameraSettingsVM SetupCameras { get; set; }
}
