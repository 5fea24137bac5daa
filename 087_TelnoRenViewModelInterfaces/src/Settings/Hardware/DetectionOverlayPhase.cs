/*
 * Lists eight detection overlay phases; Idle is declared first, so it is the enum's default value.
 */
namespace TelnoRen.ViewModel.Interfaces.Settings.Hardware
{
    public enum DetectionOverlayPhase
    {
        Idle,
        WaitingForStepOn,
        Detecting,
        Committing,
        Failed,
        TimedOut,
        Cancelled,
        Complete
    }
}
