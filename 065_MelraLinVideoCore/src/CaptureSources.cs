/*
 * Declares the contracts for video capture. A device and a per-source streamer each open, start
 * buffering, stop and close. A start scope stops once a requested time interval has been gathered
 * and returns the frames for it. The file also declares a frame-push presenter and allocators for
 * native images, compressed images and buffers. The start scope exposes the sink pool it fills,
 * and the returned frames are a disposable set of references tied to one video source.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Time;
using MelraLin.Utils.Types;
using MelraLin.Utils.Utils;
using ReactiveUI;

namespace MelraLin.Video.Core;

public interface IVideoCaptureWorkerStartScope : IBufferingDataIntervalDevice, IDisposable
{
    IVideoSinkPool BufferSink { get; }

    /// <summary>
    /// Both progress reporters default to null and the token to none, so callers can pass only the
    /// capture interval.
    /// </summary>
    Task<IVideoFramesForInterval> StopWhenIntervalFullAsync (TimeInterval captureInterval,
        IProgress<TimeSpan> gatherProgressDurationRemaining = null,
        IProgress<double> gatherProgress = null,
        CancellationToken cancellationToken = default);
}

public interface IVideoDevice : IReactiveObject, IEquatable<IVideoDevice>, Splat.IEnableLogger
{
    IVideoError VideoError { get; }

    bool HasVideoError { get; }

    VideoSource VideoSource { get; }

    bool IsOpen { get; }
    bool IsBuffering { get; }

    IVideoFrameRateMeasurement FrameRate { get; }

    bool IsBusy { get; }

    IVideoSourceConfigurator GetConfig ();

    Task OpenAsync ();

    Task CloseAsync ();

    /// <summary>
    /// The returned scope is IDisposable and carries the sink pool that frames are buffered into.
    /// </summary>
    Task<IVideoCaptureWorkerStartScope> StartAsync (TimeSpan bufferingTime,
        IMediaSinkConsumer videoSink);

    Task RestartAsync (TimeSpan bufferingTime);

    Task StopAsync ();
}

public interface IVideoFramesForInterval : IDisposable
{
    IReadOnlyList<IRef<IVideoFrame>> VideoFrames { get; }

    VideoSource VideoSource { get; }

    ICapturedVideoFramesHelper VideoFramesHelper { get; }
}

public interface IVideoPresenterFramePush : IVideoPresenter, IDisposable
{
    void NotifyNewFrame (IRef<IVideoFrame> videoFrame,
        bool canDelayCopy);
}

public interface IVideoSourceStreamer : IDisposable
{
    Task OpenAsync (VideoSource videoSource);

    Task StartAsync (TimeSpan bufferingTime,
        IRef<IVideoSinkPool> videoSinkBuffering);

    Task StopAsync ();

    Task CloseAsync ();

    VideoSourceIdentifier VideoSourceIdentifier { get; }

    INonBlockingObservable<StreamerState> CurrentState { get; }

    IVideoSourceConfigurator GetConfig ();

    VideoStreamerStatistics? GetStatistics ();

    /// <summary>
    /// Returns the pool wrapped in IRef, the same wrapper StartAsync takes, so a pool made here can
    /// be passed straight to StartAsync.
    /// </summary>
    IRef<IVideoSinkPool> CreateVideoSinkPool (TimeSpan videoBufferLength);


    IPrecisionClock? Clock { get; }
}

public interface NativeImageBaseAllocator : IObjectAllocator<NativeImageBase, NativeImageSize>
{
    void CopyImage (IVideoFrame src,
        IVideoFrame dst);

    bool CanReuse (NativeImageSize size,
        NativeImageSize nativeImageSize);
}

public interface NativeCompressedImageAllocator : IObjectAllocator<NativeCompressedImage, NativeCompressedImageSize>
{
    void CopyImage (IVideoFrame src,
        IVideoFrame dst);

    bool CanReuse (NativeCompressedImageSize a,
        NativeCompressedImageSize b);
}

public interface NativeBufferBaseAllocator : IObjectAllocator<NativeBufferBase, ulong>
{
    ulong MaxSize { get; set; }

    ulong MinSize { get; set; }
}
