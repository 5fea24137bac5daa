/*
 * Declares a setup-wizard view model wrapping one audio device, with commands to start and stop
 * recording and a settable current value alongside its name and ID.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.SetupWizard
{
    public interface IWizardAudioDeviceVM
    {
        #region Properties
        double CurrentValue { get; set; }
        ICommand RecordCommand { get; }
        ICommand StopRecordingCommand { get; } 
        string Name { get; }
        string ID { get; }
        TelnoRen.Utilities.Audio.AudioDevice AudioDevice { get; set; }
        #endregion
    }
}
