/*
 * Setup wizard root holding the registration, launch monitor, microphone and camera step view
 * models, each settable. SetupCameras is typed as the full camera settings contract.
 */
using MelraLin.Collect.Core.Audio.Processing;
using TelnoRen.ViewModel.Interfaces.LaunchMonitor.BallLand;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace TelnoRen.ViewModel.Interfaces.SetupWizard;

public interface ISetupWizardVM
{
    IRegisterUserVM RegisterUser { get; set; }

    ISetupLaunchMonitorVM SetupLaunchMonitor { get; set; }

    ISetupMicrophoneVM SetupMicrophone { get; set; }

    ICameraSettingsVM SetupCameras { get; set; }
}
