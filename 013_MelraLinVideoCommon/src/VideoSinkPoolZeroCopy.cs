/*
 * Receives video frames without copying them. Each incoming frame reference is queued, then shared
 * with the consumer's presenter when that presenter supports frame push. A constant-size strategy
 * built on the same queue is asked to release old frames after each frame and before each image
 * request. Empty images for producers come from a native image pool keyed by frame size. SyncRoot
 * guards the strategy and pool, while enqueueing locks the queue itself.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using MelraLin.Collect.Core.Video;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Utils;
using MelraLin.Video.Common.Extensions;
using MelraLin.Video.Core;
using MotionCatalyst.Logging;
using Nito.Collections;
using NativeImageSize = MelraLin.Collect.Core.Video.NativeImageSize;

namespace MelraLin.Video.Common;

public sealed class VideoSinkPoolZeroCopy : VideoSinkPoolBase, IVideoSinkPoolZeroCopy {
    private readonly NativeImageRefPool _imagePool;

    private readonly IPoolSizeStrategyConstantSize _sizeStrategy;
    private bool _isDisposed;

    public VideoSinkPoolZeroCopy(NativeImageBaseAllocator imageAllocator,
        string name,
        ISchedulers schedulers)
        : base(imageAllocator, name, schedulers) {
        _sizeStrategy = new ConstantSizeStrategy(Queue);
        _imagePool = new NativeImageRefPool(imageAllocator, false);
    }

    public override void Dispose() {
        if (_isDisposed) {
            return;
        }

        try {
            // The finally block runs base disposal and sets the flag even if the pool's disposal
            // throws.
            _imagePool.Dispose();
        }
        finally {
            base.Dispose();
            _isDisposed = true;
        }
    }

    public Ref<NativeImageBase> GetEmptyImage(NativeImageSize frameSize) {
        lock (SyncRoot) {
            CheckDisposed();

            // ReleaseOld runs before each pool request, under the same lock as ResizePoolSize.
            _sizeStrategy.ReleaseOld();
            var image = _imagePool.GetObject(frameSize);

            return image;
        }
    }

    public void ResizePoolSize(uint numFrames) {
        lock (SyncRoot) {
            CheckDisposed();
            _sizeStrategy.Resize(numFrames);
        }
    }

    protected override FrameHandlingResultEnum HandleNewFrame(IRef<IVideoFrame> videoFrame,
        bool canDelayCopy = false) {
        if (videoFrame == null) {
            throw new ArgumentNullException(nameof(videoFrame));
        }

        lock (Queue) {
            var framePushResult = Queue.Enqueue(videoFrame);
            // A non-success result returns before the presenter is notified or ReleaseOld runs.
            if (framePushResult != FrameHandlingResultEnum.Success) {
                return framePushResult;
            }
        }

        ((IVideoPresenterFramePush)Consumer?.VideoPresenter)?.NotifyNewFrame(videoFrame.Share(), canDelayCopy);
        // The presenter is notified outside both locks; ReleaseOld then runs under SyncRoot, not
        // the queue lock.
        lock (SyncRoot) {
            _sizeStrategy.ReleaseOld();
        }

        return FrameHandlingResultEnum.Success;
    }
}
