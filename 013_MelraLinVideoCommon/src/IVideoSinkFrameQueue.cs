/*
 * Declares a disposable queue of shared video frame references: enqueue reports a handling result,
 * frames are dequeued and disposed by count or duration, and the covered time interval is exposed.
 */
using System;
using System.Collections.Generic;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.Utils.Types;
using MelraLin.Utils.Utils;
using MelraLin.Video.Core;

namespace MelraLin.Video.Common;

public interface IVideoSinkFrameQueue<T> : IDisposable where T : IMediaFrame<VideoMediaType> {
    long Count { get; }

    void Clear();

    List<IRef<T>> ToList();

    void DequeueAndDisposeFrames(long numFrames);
    void DequeueAndDisposeFrames(TimeSpan duration);

    FrameHandlingResultEnum Enqueue(IRef<T> frame);

    TimeInterval CurrentTimeInterval { get; }
}
