/*
 * Declares the contract for a GigE camera streamer, which is started and stopped, reports frame
 * counts and rate, exposes a ring buffer of samples, raises an event per frame, and hands out
 * frames by time range for later release.
 */
using System;
using System.Collections.Generic;
using TelnoRen.Video.Common;
using TelnoRen.Video.Common.Utils;
namespace TelnoRen.Video.Prosilica.GigE
{
    public interface IGigEStreamer : IDisposable
    {
        RingBuffer<MediaSamplePsGigE> RingBuffer { get; }
        double FramesPerSecond { get; }
        bool Started { get; }
        GigECamera GigECamera { get; }
        int FramesReceived { get; }
        int FramesDropped { get; }
        void Dispose();
        void Start();
        void Stop();

        event Action<MediaSamplePsGigE> NewFrame;
        /// <summary>
        /// Returns the queued frames that fall between the start and stop time offsets.
        /// </summary>
        IList<MediaSamplePsGigE> GetFramesFromQueue(TimeSpan start, TimeSpan stop);
        /// <summary>
        /// Hands a frame obtained from this streamer back to it.
        /// </summary>
        void ReleaseFrame(MediaSamplePsGigE frame);
        void ReleaseFrames(IList<MediaSamplePsGigE> frames);
    }
}
