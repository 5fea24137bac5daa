/*
 * Builds the setup wizard's design-time model by creating one design model for each of its four
 * steps in the constructor. The setters are public, although ISetupWizardVM asks only for getters.
 */
using TelnoRen.ViewModel.Interfaces.SetupWizard;

namespace TelnoRen.ViewModel.Interfaces.DesignTime.SetupWizard
{
	public class SetupWizardDesignVM : ISetupWizardVM
	{
		public SetupWizardDesignVM()
		{
			RegisterUser = new RegisterUserDesignVM();
			SetupLaunchMonitor = new SetupLaunchMonitorDesignVM();
			SetupMicrophone = new SetupMicrophoneDesignVM();
            SetupCameras = new CameraSettingsDesignVM();
		}

		public IRegisterUserVM RegisterUser { get; set; }
		public ISetupLaunchMonitorVM SetupLaunchMonitor { get; set; }
		public ISetupMicrophoneVM SetupMicrophone { get; set; }
		public ICameraSettingsVM SetupCameras { get; set; }
	}
}
