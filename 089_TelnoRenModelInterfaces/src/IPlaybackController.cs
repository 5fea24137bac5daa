/*
 * Playback control: a loop flag, a toggle-play command and an observable playing state.
 */
using System.Windows.Input;

namespace TelnoRen.Model.Interfaces;

public interface IPlaybackController
{
    bool LoopPlayback { get; set; }
    ICommand TogglePlayCommand { get; }
    IObservable<bool> IsPlaying { get; }
}
