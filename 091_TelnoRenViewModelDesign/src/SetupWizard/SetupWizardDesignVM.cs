/*
 * Assembles the setup wizard for the designer by creating one design object per page in the
 * constructor: registration, launch monitor, microphone, and camera settings taken from the
 * Settings namespace. The page properties have public setters, so any page can be swapped
 * afterwards.
 */
using System.Windows;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.SetupWizard;

namespace TelnoRen.ViewModel.Design.SetupWizard
{
    public class SetupWizardDesignVM : ISetupWizardVM
    {
        public SetupWizardDesignVM()
        {
            RegisterUser = new RegisterUserDesignVM();
            SetupLaunchMonitor = new SetupLaunchMonitorDesignVM();
            SetupMicrophone = new SetupMicrophoneDesignVM();
            SetupCameras = new Settings.CameraSettingsDesignVM();
        }

        public IRegisterUserVM RegisterUser { get; set; }

        public ISetupLaunchMonitorVM SetupLaunchMonitor { get; set; }

        public ISetupMicrophoneVM SetupMicrophone { get; set; }

        public ICameraSettingsVM SetupCameras { get; set; }
    }
}
