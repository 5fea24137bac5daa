/*
 * Gives the microphone setup page design-time data: the constructor sets the trigger volume to 74,
 * and both mic commands stay null for the object's whole lifetime.
 */
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.SetupWizard;

namespace TelnoRen.ViewModel.Design.SetupWizard
{
    public sealed class SetupMicrophoneDesignVM : ISetupMicrophoneVM
    {
        public SetupMicrophoneDesignVM()
        {
            CalibratedTriggerVolume = 74d;
        }

        public double CalibratedTriggerVolume { get; set; }

        public ICommand SetAsTriggerMicCommand { get;
            private set; }

        public ICommand SetAsLessonMicCommand => null;
    }
}
