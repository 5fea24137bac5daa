/*
 * Exposes a playback service for replaying a captured take; disposable.
 */
using MelraLin.Video.Playback;

namespace TelnoRen.Model.Interfaces.Capture;

public interface ITakeCapturePlayer : IDisposable
{
    PlaybackService PlaybackService { get; }
}
