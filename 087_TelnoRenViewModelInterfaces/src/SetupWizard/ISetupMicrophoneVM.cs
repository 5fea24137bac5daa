namespace TelnoRen.ViewModel.Interfaces.SetupWizard;

using System.Windows.Input;

/// <summary>
/// View model for the microphone setup page of the setup wizard.
/// </summary>
public interface ISetupMicrophoneVM
{
    /// <summary>
    /// Gets or sets the calibrated volume threshold for the trigger microphone.
    /// </summary>
    double CalibratedTriggerVolume { get; set; }

    /// <summary>
    /// Marks a device as the trigger microphone; SetAsLessonMicCommand below marks one for lessons.
    /// </summary>
    ICommand SetAsTriggerMicCommand { get; }
    
    ICommand SetAsLessonMicCommand { get; }
}
