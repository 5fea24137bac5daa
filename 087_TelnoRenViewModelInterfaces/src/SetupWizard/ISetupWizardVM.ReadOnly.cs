/*
 * Read-only contract for the setup wizard, exposing one view model for each step: registration,
 * launch monitor, microphone and cameras.
 */
using System.Diagnostics.CodeAnalysis;
using TelnoRen.ViewModel.Interfaces.Menu.MyProducts;
using TelnoRen.ViewModel.Interfaces.Menu.ProgramSettings;

namespace TelnoRen.ViewModel.Interfaces.SetupWizard
{
	public interface ISetupWizardVM
	{
		IRegisterUserVM RegisterUser { get; }
		ISetupLaunchMonitorVM SetupLaunchMonitor { get; }
		ISetupMicrophoneVM SetupMicrophone { get; }

		ICameraSettingsVM SetupCameras { get; }
	}
}
