/*
 * Captured take data with time resolution and duration, notified of playback state changes.
 */
using MelraLin.TimeLine;
using System;

namespace TelnoRen.Model.Interfaces;

public interface ITakeCaptureData : IDisposable
{
    TimeSpan Resolution { get; }
    TimeSpan Duration { get; }
    void OnPlaybackStateChange(TimeLineState state);
}
