/*
 * Runs continuous capture for an opened uEye camera into a video buffer pool. The constructor
 * subscribes to frame-received events and preallocates pool buffers sized for the buffering time
 * at the maximum frame rate. It registers those buffers with the camera as a sequence ring, turns
 * the external trigger off and starts capture; if any step fails, it disposes what was built and
 * rethrows. On each frame event it reads the camera's current sequence position under a lock,
 * collects the slots written since the last read, timestamps them through a clock sync and passes
 * them to the pool. Dropped frames are counted from gaps in device frame numbers.
 */
namespace MelraLin.Video.IDS;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading;
using Collect.Core.Video;
using MelraLin.Video.Common;
using MelraLin.Video.Common.Buffering;
using Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Video;
using Interop;
using static MelraLin.Video.IDS.Interop.uEye;
using IVideoFrame = MelraLin.Video.Core.IVideoFrame;
using InterlaceOptions = MelraLin.Video.Core.InterlaceOptions;
using Error;
using global::MotionCatalyst.Logging;
using MelraLin.Utils.Types;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;

public sealed partial class UEyeCameraAcquisitionScope : ICameraAcquisitionScope, IDisposable
{
  /// <summary>
  /// Token returned by LockAndPreAllocateBuffers, held for the life of the scope.
  /// </summary>
  private readonly System.IDisposable _sinkLock;
  /// <summary>
  /// Camera buffer registrations in ring order. The list also serves as the lock between
  /// registration and frame handling.
  /// </summary>
  private readonly List<EnqueuedBuffer> _enqueuedBuffers = new();
  private readonly DisposableGroup _events = new();
  /// <summary>
  /// Pool images from preallocation, one per ring slot.
  /// </summary>
  private readonly Ref<NativeImage>[] _allocatedFrames;
  private readonly IuEye _api;
  private readonly UEyeCameraOpenScope _cameraOpenScope;
  private readonly DisposableGroup _uEyeMessages = new();
  private readonly Ref<IVideoBufferPool> _videoBufferPoolRef;
  private bool _isDisposed;

  /// <summary>
  /// Serializes frame handling with the disposed check.
  /// </summary>
  private readonly Lock _syncRoot = new();

  // ReSharper disable once ConvertToPrimaryConstructor
  public UEyeCameraAcquisitionScope(
    UEyeCameraOpenScope cameraOpenScope,
    Ref<IVideoBufferPool> videoBufferPoolRef,
    IPrecisionClockFactory clockFactory,
    IuEye api,
    TimeSpan bufferingTime)
  {
    ArgumentNullException.ThrowIfNull(clockFactory);
    _cameraOpenScope = cameraOpenScope ?? throw new ArgumentNullException(nameof(cameraOpenScope));
    _videoBufferPoolRef = videoBufferPoolRef;
    _api = api ?? throw new ArgumentNullException(nameof(api));

    try
    {
      // Frame events drive HandleNewFrames; the subscription is kept in _events.
      IObservable<Unit> frameReady =
        UEyeEventObserverFactory.Create(_api, _cameraOpenScope.Handle, UEvent.FrameReceived);
      _events.Add(
        frameReady.Subscribe(_ => { HandleNewFrames(); }));

      {
        double maxFps = _cameraOpenScope.GetCurrentSettingsMaxFps();
        // A zero, negative or infinite rate would give an unusable ring size.
        if (maxFps <= 0 || double.IsInfinity(maxFps))
        {
          throw new InvalidOperationException($"{nameof(maxFps)} is {maxFps}");
        }

        // The ring covers bufferingTime at maxFps, rounded up: 60 fps and 0.5 s give 30 buffers.
        uint capacity = (uint)System.Math.Ceiling(maxFps * bufferingTime.TotalSeconds);


        bool flipped = _cameraOpenScope.GetPixelFormatFlipped();

        ImagePixelFormatEnum ueyePixelFormat = _cameraOpenScope.GetPixelFormat();
        var imageFormat = new ImageFormat(ueyePixelFormat, ColorRange.PC, ColorSpace.Bt601);

        ImageMediaType cachedImageFormat = ImageMediaType.Cache.CreateCached(imageFormat,
          _cameraOpenScope.ImageSize.Size, flipped, new Rational());

        _sinkLock = ((IVideoBufferPoolPreAllocate)_videoBufferPoolRef.Value).LockAndPreAllocateBuffers(
          capacity, cachedImageFormat, _cameraOpenScope.ImageSize, out _allocatedFrames);
      }

      // Registration needs _allocatedFrames, so it must follow preallocation.
      EnqueueBuffers(_allocatedFrames);

      // Reading starts at ring slot 0.
      _lastFrameIndexRead = 0;


      Clock = clockFactory.CreateClock(true);
      _clockSync = new UEyeClockSync(Clock, 2, 10, 50, 0.001);

      {
        // Selects free-run mode before capture starts, so frames come without an external trigger.
        int nRet = _api.is_SetExternalTrigger(_cameraOpenScope.Handle,
          (int)SET_TRIGGER.IS_SET_TRIGGER_OFF);
        UEyeError.ThrowExceptionForError(_api, _cameraOpenScope.Handle, nameof(_api.is_SetExternalTrigger), nRet);
      }

      {
        // Starts continuous capture without blocking; frames then arrive through the event
        // subscription.
        int nRet = _api.is_CaptureVideo(_cameraOpenScope.Handle, IS.DONT_WAIT);
        UEyeError.ThrowExceptionForError(_api, _cameraOpenScope.Handle, nameof(_api.is_CaptureVideo), nRet);
      }
    }
    catch (Exception e)
    {
      Log.Video.Warn(e, "Failed");

      try
      {
        // Cleans up the partly built state. A cleanup failure is only logged, so the original
        // exception is still rethrown.
        Dispose(disposing: true);
      }
      catch (Exception exception)
      {
        Log.Video.Error(exception, "Failed to Dispose after ctor exception");
      }

      throw;
    }
  }

  ~UEyeCameraAcquisitionScope()
  {
    Dispose(disposing: false);
  }

  public IPrecisionClock Clock { get; }

  public void Dispose()
  {
    Dispose(disposing: true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Unregisters one buffer from the camera. Errors are logged and swallowed.
  /// </summary>
  private void DequeueBuffer(EnqueuedBuffer enqueuedBuffer)
  {
    try
    {
      int nRet = _api.is_FreeImageMem(_cameraOpenScope.Handle, enqueuedBuffer.NativeImage.Value[0],
        enqueuedBuffer.BufferId);
      UEyeError.ThrowExceptionForError(_api, _cameraOpenScope.Handle, nameof(_api.is_FreeImageMem), nRet);
    }
    catch (Exception e)
    {
      Log.Video.Error(e, $"Failed for enqueued buffer ({enqueuedBuffer})");
    }
  }

  private unsafe void EnqueueBuffers(Ref<NativeImage>[] images)
  {
    try
    {
      for (int ringbufferIndex = 0; ringbufferIndex < images.Length; ringbufferIndex++)
      {
        Ref<NativeImage> image = images[ringbufferIndex];
        int bufferId;
        {
          int width = _cameraOpenScope.GetImageWidth();
          int height = _cameraOpenScope.GetImageHeight();
          int bitsPixel = _cameraOpenScope.GetBitsPixel();
          // Only the first plane of each image is registered with the camera.
          NativeBuffer ptr = image.Value[0];
          int nRet = _api.is_SetAllocatedImageMem(_cameraOpenScope.Handle, width, height, bitsPixel, ptr,
            &bufferId);
          UEyeError.ThrowExceptionForError(_api, _cameraOpenScope.Handle,
            nameof(_api.is_SetAllocatedImageMem), nRet);
          // The entry is recorded before AddToSequence, so it stays listed even if that call
          // fails.
          lock (_enqueuedBuffers)
          {
            _enqueuedBuffers.Add(new EnqueuedBuffer(ringbufferIndex, bufferId, image));
          }

          // HandleNewFrames takes the camera's 1-based sequence number minus one as the ring
          // index, which depends on buffers being appended in this order.
          nRet = _api.is_AddToSequence(_cameraOpenScope.Handle, ptr, bufferId);
          UEyeError.ThrowExceptionForError(_api, _cameraOpenScope.Handle, nameof(_api.is_AddToSequence), nRet);
        }
      }
    }
    catch (Exception e)
    {
      Log.Video.Error(e, "Failed");
      // The constructor catches this and disposes.
      throw;
    }
  }

  private unsafe void HandleNewFrames()
  {
    using Lock.Scope _ = _syncRoot.EnterScope();
    // Events that arrive after disposal are ignored.
    if (_isDisposed)
    {
      return;
    }

    {
      int bufferNumber = 0;
      sbyte* writeBufPtr;
      sbyte* lastBufPtr;
      // Only the sequence number is used; the write and last pointers are not read.
      int nRet = _api.is_GetActSeqBuf(_cameraOpenScope.Handle, &bufferNumber, &writeBufPtr, &lastBufPtr);
      UEyeError.ThrowExceptionForError(_api, _cameraOpenScope.Handle, nameof(_api.is_GetActSeqBuf), nRet);
      // bufferNumber is 1-based, and zero means no buffer has been reported.
      if (bufferNumber == 0)
      {
        Log.Video.Debug("pnNum == 0");
        return;
      }

      List<EnqueuedBuffer> frames = new();
      // Gives the 0-based ring slot that the camera reported.
      int newLastFrameIndex = bufferNumber - 1;

      lock (_enqueuedBuffers)
      {
        int newFramesCount;
        // With 10 slots, last read 2 and new 7 give 5 frames; last read 8 and new 1 give 10 - 8 +
        // 1 = 3.
        if (newLastFrameIndex >= _lastFrameIndexRead)
        {
          newFramesCount = newLastFrameIndex - _lastFrameIndexRead;
        }
        else
        {
          newFramesCount = _enqueuedBuffers.Count - _lastFrameIndexRead + newLastFrameIndex;
        }

        // Fewer than 3 new frames are left for a later event. _lastFrameIndexRead is unchanged, so
        // they are counted again then.
        if (newFramesCount < 3)
        {
          return;
        }

        {
          for (int i = 0; i < newFramesCount; i++)
          {
            // Collects slots from _lastFrameIndexRead up to, but not including, newLastFrameIndex,
            // wrapping around: 8, 9, 0 in the wrap example.
            int ringbufferIndex = (_lastFrameIndexRead + i) % _enqueuedBuffers.Count;
            // First throws if no registration has this slot.
            EnqueuedBuffer enqueuedBuffer = _enqueuedBuffers.First(a => a.RingBufferIndex == ringbufferIndex);
            frames.Add(enqueuedBuffer);
          }
        }
      }

      // The next call resumes at the newest reported slot.
      _lastFrameIndexRead = newLastFrameIndex;

      if (frames.Count > 0)
      {
        // All frames in the batch are timestamped before any is handed to the pool.
        IEnumerable<VideoFrame> newVideoFrames = ProcessNewFrames(frames);

        try
        {
          foreach (VideoFrame videoFrame in newVideoFrames)
          {
            _videoBufferPoolRef.Value.FrameReceived(RefExtensions.Own<IVideoFrame>(videoFrame), canDelayCopy: true);
          }
        }
        catch (VideoBufferPoolClosedException)
        {
          {
            // A closed pool stops live capture and waits for it to end; the rest of this batch is
            // not delivered.
            nRet = _api.is_StopLiveVideo(_cameraOpenScope.Handle, IS.WAIT);
            UEyeError.ThrowExceptionForError(_api, _cameraOpenScope.Handle, nameof(_api.is_StopLiveVideo), nRet);
          }
        }
      }
    }
  }

  private List<VideoFrame> ProcessNewFrames(List<EnqueuedBuffer> frames)
  {
    List<VideoFrame> newFrames = new();

    // Zero means no earlier frame in this batch, so the first frame is never rejected as out of
    // order.
    ulong previousMonotonicTimestamp = 0;
    for (int i = 0; i < frames.Count; i++)
    {
      EnqueuedBuffer frame = frames[i];

      UEYEIMAGEINFO imageInfo = new();
      int nRet = _api.is_GetImageInfo(_cameraOpenScope.Handle, frame.BufferId, ref imageInfo,
        System.Runtime.InteropServices.Marshal.SizeOf(imageInfo));
      UEyeError.ThrowExceptionForError(_api, _cameraOpenScope.Handle, nameof(_api.is_GetImageInfo), nRet);

      ulong monotonicTimestamp = imageInfo.u64TimestampDevice;
      ulong frameNumber = imageInfo.u64FrameNumber;

      // Every device timestamp feeds the sync, including frames skipped below.
      _clockSync.AddSample(monotonicTimestamp);

      // _previousFrameNumber carries over between batches, and zero means none yet. Frame 10 after
      // frame 7 reports 2 dropped.
      if (_previousFrameNumber > 0)
      {
        ulong numFramesMissed = frameNumber - _previousFrameNumber;
        if (numFramesMissed > 1)
        {
          _videoBufferPoolRef.Value.FramesDropped(num: (uint)(numFramesMissed - 1));
        }
      }

      // A timestamp that goes backwards ends the batch, and this frame and the ones after it are
      // not delivered.
      if (previousMonotonicTimestamp > 0 && (monotonicTimestamp < previousMonotonicTimestamp))
      {
        break;
      }

      // A null result skips the frame, and _previousFrameNumber and previousMonotonicTimestamp
      // keep their older values.
      System.TimeSpan? systemTime = _clockSync.ToSystemTime(monotonicTimestamp);
      if (systemTime is null)
      {
        Log.Video.Debug("Clock not synchronized yet, skipping frame");
        continue;
      }

      // The frame holds a shared reference to the ring slot's image; its end time is left at zero.
      VideoFrame videoFrame = new(
        image: frame.NativeImage.Share(),
        mediaTimeStart: systemTime.Value,
        mediaTimeEnd: System.TimeSpan.Zero,
        processingTransforms: ((VideoSource)_cameraOpenScope.VideoSource).ImageSettingsTransforms,
        interlaced: new InterlaceOptions());
      newFrames.Add(videoFrame);


      _previousFrameNumber = frameNumber;
      previousMonotonicTimestamp = monotonicTimestamp;
    }

    return newFrames;
  }

  /// <summary>
  /// Pairs a camera buffer id with its ring slot and its pool image.
  /// </summary>
  private readonly struct EnqueuedBuffer
  {
    public readonly int BufferId;
    public readonly Ref<NativeImage> NativeImage;
    public readonly int RingBufferIndex;

    public EnqueuedBuffer(int ringBufferIndex, int bufferId, Ref<NativeImage> nativeImage)
    {
      RingBufferIndex = ringBufferIndex;
      BufferId = bufferId;
      NativeImage = nativeImage;
    }

    public override string ToString()
    {
      return $"EnqueuedBuffer ({BufferId} {RingBufferIndex})";
    }
  }


  /// <summary>
  /// The 0-based ring slot where the next read begins.
  /// </summary>
  private int _lastFrameIndexRead;
  /// <summary>
  /// Device frame number of the last delivered frame; it stays 0 until a frame is delivered.
  /// </summary>
  private ulong _previousFrameNumber;

  private readonly UEyeClockSync _clockSync;
}
