/*
 * A disposable sink that takes frames by reference and reports received and dropped counts and
 * average time per frame as observables; FramesDropped counts drops without any frames.
 */
using System;
using MelraLin.Utils.Utils;
using MelraLin.Video.Core;

namespace MelraLin.Collect.Core.Video
{
    public interface IVideoSink : IDisposable
    {
        IObservable<TimeSpan> AverageTimePerFrame { get; }

        IMediaSinkConsumer Consumer { get; set; }

        IObservable<int> NumFramesDropped { get; }
        IObservable<int> NumFramesReceived { get; }

        void FrameDropped(IRef<IVideoFrame> videoFrame);
        void FrameReceived(IRef<IVideoFrame> videoFrame, bool canDelayCopy);

        void FramesDropped(uint num);
    }
}
