/*
 * Controls a DV tape device: transport commands (play, pause, stop, fast and play-speed forward
 * and rewind), seeking and reading the tape time. It also covers tape position and duration and
 * attaching a video source and window.
 */
using System;

namespace TelnoRen.Video.Interfaces
{
    /// <summary>
    /// Playback is 0, so it is the default value. Play and Other share values with Playback and
    /// None, so a switch can list only one name of each pair.
    /// </summary>
    public enum DVStateEnum
    {
        Playback,
        Record,
        None,

        // The same states under the names the DV tape graph (168) uses (aliases).
        Play = Playback,
        Other = None
    }

    public interface IGraphDVTape
    {
        void SetVideoSource(VideoSourceDirectShow videoSource);
        void SetVideoWindow(VideoSourceDirectShow videoSource, IVideoEndpoint element);

        TimeSpan TapePosition { get; set; }
        TimeSpan TapeDuration { get; }

        void DVPlay();
        void DVPause();
        void DVStop();
        void DVPlayFastForward();
        void DVPlayFastRewind();
        void DVFastForward();
        void DVFastRewind();
        void DVSeek(TimeSpan span);
        DVStateEnum DVGetMode();

        void GoToPosition(TimeSpan span);
        TimeSpan DVGetTime();
    }

}
