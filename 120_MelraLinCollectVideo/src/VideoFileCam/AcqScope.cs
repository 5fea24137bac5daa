/*
 * Plays a video file as if it were a live camera. A file player decodes frames, and a looping
 * standalone playback service moves positions across the file's duration. Each position becomes a
 * frame pushed into the shared buffer pool. The constructor loads the player, builds the timeline,
 * subscribes to positions and starts playback only as its last step. Frames are stamped with the
 * scope's own clock rather than the file position.
 */
using System.Drawing;
using System.Reactive.Linq;
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.TimeLine;
using MelraLin.Utils;
using MelraLin.Utils.Types;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Common;
using MelraLin.Video.Common.Buffering;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Playback;
using MelraLin.Video.FFmpeg.Utils;
using MelraLin.Video.FFMS2;
using MelraLin.Video.Playback;
using MelraLin.Video.Windows;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;
using Size = MelraLin.Utils.Types.Size;
// ReSharper disable InconsistentlySynchronizedField
// ReSharper disable AccessToDisposedClosure

namespace MelraLin.Collect.Video.VideoFileCam;

public sealed class AcqScope : ICameraAcquisitionScope, IDisposable
{
  private readonly VideoSourceFile _videoSource;
  private readonly Ref<IVideoBufferPool> _videoBufferPool;
  private readonly RefObjectPool<Bitmap, (Size size, ImagePixelFormatEnum format)> _bitmapPool;
  /// <summary>
  /// Set by Dispose and checked by FrameTimerElapsed, so positions arriving during teardown produce
  /// no frames.
  /// </summary>
  private bool _isDisposed;
  private readonly PlaybackService _playbackService;
  private readonly IVideoPlayer _videoPlayer;
  private readonly IDisposable _playSub;

  public AcqScope(VideoSourceFile videoSource, TimeSpan bufferDuration, IPrecisionClockFactory clockFactory,
    IPrecisionTimerFactory timerFactory, Ref<IVideoBufferPool> videoBufferPool)
  {
    ArgumentNullException.ThrowIfNull(videoSource);
    ArgumentNullException.ThrowIfNull(clockFactory);

    _videoSource = videoSource;
    _videoBufferPool = videoBufferPool;
    
    _bitmapPool = new(objectParameter => new Bitmap(
        objectParameter.size.Width,
        objectParameter.size.Height,
        objectParameter.format.GetImagingBitmapPixel()),
      checkAllReleasedOnDispose: false);

    // The source identifier is used as the file path, and only its extension picks the decoder.
    var fileInfo = new FileInfo(videoSource.Identifier);

    // A .nut extension, matched case-insensitively, selects the FFmpeg player; every other
    // extension goes to FFMS2.
    if (fileInfo.Extension.Equals(".nut", StringComparison.InvariantCultureIgnoreCase))
      _videoPlayer = new VideoPlayerFFmpeg(fileInfo);
    else
      _videoPlayer = new VideoPlayerFFMS2(fileInfo);

    // Loading must come first, since Resolution and Duration are read right after it.
    _videoPlayer.Load(null, CancellationToken.None);

    // Converts one unit of the inverted player resolution into ticks. For example, a resolution of
    // 25/1 inverts to 1/25 s, and av_rescale_q(1, 1/25, 1/10,000,000) gives 400,000 ticks, which
    // is 40 ms.
    var resolution = TimeSpan.FromTicks(ffmpeg.av_rescale_q(
      1,
      _videoPlayer.Resolution.Invert().ToAVRational(),
      new AVRational { num = 1, den = (int)TimeSpan.TicksPerSecond }));

    // Create playback service
    _playbackService = PlaybackService.CreateStandalone(clockFactory, timerFactory, "File cam", resolution);

    // Loop is set so playback does not stop at the end of the file-length timeline added below.
    _playbackService.Loop = true;

    _playbackService.RootGroup.Add(new TimeLine.TimeLine
    {
      Duration = _videoPlayer.Duration,
      Resolution = resolution
    });

    // This clock is separate from the playback service, and its elapsed time, not the file
    // position, stamps each frame.
    Clock = clockFactory.CreateClock(true);

    // Every position emitted by the service's state becomes one frame request.
    _playSub = _playbackService.Observer.State
      .Select(v => v.Pos)
      .Subscribe(FrameTimerElapsed);

    ((IVideoBufferPoolCopyingDurationSize)_videoBufferPool.Value).Resize(bufferDuration);

    // Playback starts only after the subscription and the pool resize, so the first positions
    // already reach a sized pool.
    _playbackService.Play();
  }

  public IPrecisionClock Clock { get; }

  /// <summary>
  /// Stops the playback first, so no position arrives during teardown, then releases the player,
  /// the bitmaps and this scope's reference on the buffer pool, which the streamer handed over at
  /// creation.
  /// </summary>
  public void Dispose()
  {
    if (_isDisposed)
      return;

    _isDisposed = true;
    _playSub.Dispose();
    _playbackService.Dispose();
    _videoPlayer.Dispose();
    _bitmapPool.Dispose();
    _videoBufferPool.Dispose();
  }

  private void FrameTimerElapsed(TimeSpan time)
  {
    // Positions can still arrive while Dispose runs; once the flag is set they are ignored.
    if (_isDisposed)
      return;

    try
    {
      // Fetches the decoded image nearest to the position. Only the interlace options are used
      // from it, while processing transforms come from the video source.
      var resultBitmap = _videoPlayer.GetImageClosest(
        time,
        default,
        out _,
        out _,
        out var imageSettingsTransforms,
        out var interlaceOptions);

      // No image for this position means no frame is sent.
      if (resultBitmap == null)
        return;

      using (resultBitmap)
      {
        var sinceStart = Clock.GetTimeSpan();

        // The image is shared into the frame before the using block disposes resultBitmap. Start
        // and end are both the same clock reading, so the frame has no duration.
        var resultFrame = new VideoFrame(
            image: resultBitmap.Value.Share(),
            mediaTimeStart: sinceStart,
            mediaTimeEnd: sinceStart,
            processingTransforms: _videoSource.ImageSettingsTransforms,
            interlaced: interlaceOptions)
          .Own<IVideoFrame>();
        
        _videoBufferPool.Value.FrameReceived(resultFrame, true);
      }
    }
    catch (ReferenceCounterDisposedException)
    {
      // This happens when the session ends
    }
    catch (ObjectDisposedException)
    {
      // This happens when the session ends
    }
    catch (VideoBufferPoolClosedException)
    {
      // This happens when restarting the playback
    }
  }
}
