using System;

namespace TelnoRen.Video.Interfaces
{
    /// <summary>
    /// Closed is first, so a default status reads as no file opened.
    /// </summary>
    public enum PlaybackStatusType
    {
        Closed,
        Opened,
        Stopped,
        Paused,
        Playing,
        Complete,

        /// <summary>Alias of Playing, the name 166's VideoPlaybackService reports a running playback by.</summary>
        Running = Playing
    }

    /// <summary>
    /// Tells the listener how to cast the value argument of PlaybackUpdateDelegate.
    /// </summary>
    public enum PlaybackUpdateType
    {
        Position,
        Status,
        Rate,
        Duration,
        FrameStepped,

        /// <summary>The position went back to the first frame (value: the frame number, 0).</summary>
        FirstFrame,

        /// <summary>Alias of Status, the name the DirectShow playback graph (168) uses.</summary>
        StatusChange = Status,

        // Names 166's VideoPlaybackService uses (aliases): the position (Time), a frame step (FullStep), the rate (RateChange)
        // and the playback status (PlaybackState, value a PlaybackStatusType).
        Time = Position,
        FullStep = FrameStepped,
        RateChange = Rate,
        PlaybackState = Status
    }

    /// <summary>
    /// The value is boxed as object, so a handler casts it by the type argument.
    /// </summary>
    public delegate void PlaybackUpdateDelegate(object source, PlaybackUpdateType type, object value);

    public interface IGraphPlaybackFile
        : IDisposable, IVideoViewEndpoint
    {
        event PlaybackUpdateDelegate PlaybackUpdate;

        /// <summary>
        /// TimePerFrame is the reciprocal of FrameRate; at 25 frames per second it is 40 ms.
        /// </summary>
        double FrameRate { get; }

        TimeSpan TimePerFrame { get; }

        /// <summary>
        /// PlaybackRate is a multiplier, so 1.0 is normal speed and 0.5 is half speed.
        /// </summary>
        double PlaybackRate { get; set; }

        TimeSpan Duration { get; }
        /// <summary>
        /// Position is settable, so a seek goes through this property and shows up as a Position
        /// update.
        /// </summary>
        TimeSpan Position { get; set; }

        bool Running { get; }

        IVideoSource VideoSource { get; }

        /// <summary>
        /// unique id for graph.
        /// </summary>
        int ID { get; }

        /// <summary>
        /// Opens the specified file.
        /// </summary>
        /// <param name="file">The file.</param>
        void Open(IVideoSource @file);


        /// <summary>
        /// Closes this instance.
        /// </summary>
        void Close();

        /// <summary>
        /// Toggles the pause.
        /// </summary>
        void TogglePlayPause();

        /// <summary>
        /// Plays this instance.
        /// </summary>
        void Play();

        /// <summary>
        /// Pauses this instance.
        /// </summary>
        void Pause(bool alert = true);


        /// <summary>
        /// Steps a whole number of frames; a negative value means stepping back.
        /// </summary>
        void StepFrames(int framesToStep);
 

        /// <summary>
        /// Stops the specified pause on first frame.
        /// </summary>
        /// <param name="pauseOnFirstFrame">if set to <c>true</c> [pause on first frame].</param>
        void Stop(bool pauseOnFirstFrame = false);


     /// <summary>
        /// Runs at a given time.
     /// </summary>
        /// <param name="ticks">The ticks.</param>
        /// <returns></returns>
        bool RunAt(long ticks);


        /// <summary>
        /// Resets every attached video window at once, unlike the indexed reset on the multi-window
        /// interfaces.
        /// </summary>
        void ResetAllVideoWindows();

        /// <summary>
        /// Nullable, so callers must handle null when no statistics are available.
        /// </summary>
        VideoEndpointStatistics? GetRenderingStats();

        /// <summary>
        /// tell the graph we are done with it and that it can release references to its children.
        /// </summary>
        void Dispose();
    }
}
