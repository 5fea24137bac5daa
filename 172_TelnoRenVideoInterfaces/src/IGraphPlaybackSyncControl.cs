/*
 * Controls synchronized playback of several clips, each addressed by an integer index. It extends
 * the multi-window contract, so each index can also have video windows attached. Rate, frame
 * timing, duration and position apply to the whole group. Each clip also has its own duration,
 * frame time, position, temporary position, sync position and offset. A virtual timeline exposes
 * the combined timing.
 */
using System.Collections.Generic;
using System;

namespace TelnoRen.Video.Interfaces
{
    public interface IGraphPlaybackSyncControl
        : IGraphVideoMultiWindow
    {
        #region Rate
        TimeSpan TimePerFrame { get; }
        double FrameRate { get; }
        double PlaybackRate { get; set; }
        #endregion

        #region Position
        TimeSpan Duration { get; }
        TimeSpan Position { get; set; }
        TimeSpan PositionSnapped { get; }
        /// <summary>
        /// The virtual timeline offers per-id start, stop, offset and duration lookups next to the
        /// group Duration and Position here.
        /// </summary>
        IVirtualTimeLine VirtualTimeLine { get; }
        #endregion

        bool AutoRewind { get; set; }

        bool Syncing { get; }

        /// <summary>
        /// This same integer index selects a clip in GetVideoSource and CloseVideoSource and in
        /// every per-clip getter, setter and stepping call below.
        /// </summary>
        void SetVideoSource(int index, IVideoSource filePath);
        IVideoSource GetVideoSource(int index);
        void CloseVideoSource(int index);

       
        void Play();
        void Pause();
        void Stop(bool pauseOnFirstFrame);
        void StepFrames(int framesToStep);

        /// <summary>
        /// The parameter named clip, and i elsewhere, is the same clip index used by
        /// SetVideoSource.
        /// </summary>
        TimeSpan GetDurationForClip(int clip);
        TimeSpan GetFrameTimeForClip(int clip);

        void StopSync();
        void StartSync();
        TimeSpan GetClipPosition(int i);
        TimeSpan GetClipTempPosition(int i);
        TimeSpan GetClipSyncPosition(int i);

        void SetClipSyncPosition(int index, TimeSpan syncPosition);
        void SetClipOffset(int index, TimeSpan offset);

        /// <summary>
        /// StartStopSync sits beside the separate StartSync and StopSync, and Syncing reports the
        /// current sync state.
        /// </summary>
        void StartStopSync();
        void SetClipTempPosition(int i, TimeSpan position);
        void TempStepFramesClip(int i, int frames);
        /// <summary>
        /// The result is nullable, so callers must handle a missing value for a clip.
        /// </summary>
        VideoEndpointStatistics? GetClipRenderingStats(int i);

        /// <summary>
        /// The two overloads differ: one sets a single clip's flag by index, and the other takes a
        /// map from clip index to flag together with a position.
        /// </summary>
        void SetVideoClipEnabled(int p0, bool isChecked);

        bool GetVideoClipEnabled(int i);

        void SetVideoClipEnabled(Dictionary<int, bool> videoClipsEnabled, TimeSpan pos);

        void CloseAll();
    }
}
