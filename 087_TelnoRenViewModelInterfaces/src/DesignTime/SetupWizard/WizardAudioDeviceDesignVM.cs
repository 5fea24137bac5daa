/*
 * Internal, empty design-time audio device. The constructor sets nothing, so the commands, Name,
 * ID and AudioDevice stay null and CurrentValue stays zero until something assigns them.
 */
using System.Windows;
using System.Windows.Input;
using TelnoRen.Utilities.Audio;
using TelnoRen.ViewModel.Interfaces.SetupWizard;

namespace TelnoRen.ViewModel.Interfaces.DesignTime.SetupWizard
{
	internal class WizardAudioDeviceDesignVM : IWizardAudioDeviceVM
	{
		#region IWizardAudioDeviceVM implementation

		public double CurrentValue { get; set; }

		public ICommand RecordCommand { get; set; }

		public ICommand StopRecordingCommand { get; set; }

		public string Name { get; set; }

		public string ID { get; set; }

		public AudioDevice AudioDevice { get; set; }

		#endregion

		public WizardAudioDeviceDesignVM()
		{

		}
	}
}
