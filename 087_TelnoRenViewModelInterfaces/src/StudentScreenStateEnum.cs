/*
 * What the student screen shows: the logo, playback or capture.
 */
namespace TelnoRen.ViewModel.Interfaces;

public enum StudentScreenStateEnum
{
    Logo,
    Playback,
    Capture
}
