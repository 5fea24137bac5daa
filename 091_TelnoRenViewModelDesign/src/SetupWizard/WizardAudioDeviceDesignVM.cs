/*
 * Implements IWizardAudioDeviceVM as a plain holder: every member is a settable auto-property with
 * no behavior, and the commands, name, ID and device start as null.
 */
using System.Windows.Input;
using TelnoRen.Utilities.Audio;
using TelnoRen.ViewModel.Interfaces.SetupWizard;

namespace TelnoRen.ViewModel.Design.SetupWizard;

internal sealed class WizardAudioDeviceDesignVM : IWizardAudioDeviceVM
{
	public double CurrentValue { get; set; }
	public ICommand? RecordCommand { get; set; }
	public ICommand? StopRecordingCommand { get; set; }
	public string? Name { get; set; }
	public string? ID { get; set; }
	public AudioDevice? AudioDevice { get; set; }
}
