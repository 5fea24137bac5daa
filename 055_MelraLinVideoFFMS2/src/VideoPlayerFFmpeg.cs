/*
 * Turns a video file into frames looked up by time or by index, on top of a VideoDecoderFFmpeg
 * that supplies native AVFrames and the frame/time maps. Each decoded AVFrame is copied into an
 * image taken from a pool, then handed back to the decoder with FreeFrame. The copy is wrapped in
 * a VideoFrame that carries rotation, flip, mirror and deinterlace settings. Load must run first:
 * until then both getters throw and the count, duration and size properties return zero. The
 * transform settings live in fields shared by both getters and are rebuilt only when the caller's
 * transforms or the frame's interlace bit change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Playback;
using MelraLin.Video.FFmpeg;
using TelnoRen.Utilities.Ref;
using static MelraLin.Video.FFmpeg.FFmpegPixelFormatHelper;
using ColorRange = MelraLin.MotionCatalyst.DomainModel.Video.ColorRange;
using ColorSpace = MelraLin.MotionCatalyst.DomainModel.Video.ColorSpace;
using System.Threading;
namespace MelraLin.Video.FFMS2 {
  /// <summary>
  /// Represents a video player using FFmpeg for decoding video files.
  /// </summary>
  public sealed class VideoPlayerFFmpeg : IDisposable, IVideoPlayer {
    /// <summary>
    /// Supplies the native buffers for _imagePool, which hands out images sized by the
    /// NativeImageDef built for each frame.
    /// </summary>
    private readonly FFNativeImageAllocator _nativeImageAllocator = new FFNativeImageAllocator();
    private readonly VideoDecoderFFmpeg _decoder;
    private readonly NativeImageRefPool _imagePool;
    private bool _isDisposed;

    // Cache player-level transforms (rotation, flip, mirror)
    private IVideoPlayer.VideoPlayerTransforms _cachedPlayerTransforms = default;

    // Cache image-level transforms (rotation from filter, deinterlace)
    private ImageProcessingTransforms _cachedImageTransforms = new ImageProcessingTransforms();
    private int _cachedInterlacedFrameStatus = -1; // -1 = not initialized, 0=non-interlaced, 1=interlaced
    
    // Cached flag to track if transforms need to be recomputed
    private bool _transformsNeedUpdate = true;
    /// <summary>
    /// Set only by Load, after the decoder has loaded; it gates every getter and property that
    /// reads decoder data.
    /// </summary>
    private Boolean _isLoaded = false;
    /// <summary>
    /// Added to the caller's rotation when the rotate filter is built; Load resets it to zero.
    /// </summary>
    private Int32 _rotation = 0;

    public VideoPlayerFFmpeg(FileInfo file) {
      _imagePool = new NativeImageRefPool(_nativeImageAllocator, false);
      _decoder = new VideoDecoderFFmpeg(file);
    }
    public TimeSpan Duration => _decoder.Duration;
    public Rational Resolution => _decoder.Resolution;
    public SortedDictionary<int, long> FrameToTime => _decoder.FrameToTime;
    public SortedDictionary<long, int> TimeToFrame => _decoder.TimeToFrame;
    public AVPixelFormat? PixelFormat => _decoder.PixelFormat;

    /// <summary>
    /// Counts the entries in the decoder's frame-to-time map, so valid indices run from 0 to
    /// FrameCount - 1.
    /// </summary>
    public int FrameCount {
      get {
        if (!_isLoaded)
          return 0;
        return _decoder.FrameToTime?.Count ?? 0;
      }
    }

    public TimeSpan FrameDuration {
      get {
        // Resolution is used here as a frame rate, and a zero part would make the division
        // meaningless, so both give TimeSpan.Zero.
        if (!_isLoaded || _decoder.Resolution.Denominator == 0 || _decoder.Resolution.Numerator == 0)
          return TimeSpan.Zero;

        // For 30000/1001 the rate is about 29.97, so one frame lasts about 33.37 ms.
        double frameRate = (double)_decoder.Resolution.Numerator / _decoder.Resolution.Denominator;
        return TimeSpan.FromSeconds(1.0 / frameRate);
      }
    }

    public long EstimatedFrameSizeBytes {
      get {
        if (!_isLoaded)
          return 0;

        // Estimate based on frame dimensions, assuming four bytes per pixel
        var width = _decoder.FrameWidth;
        var height = _decoder.FrameHeight;

        // The cast to long comes before the multiply, so the product cannot overflow int. For
        // example, 1920 × 1080 × 4 = 8,294,400 bytes.
        return (long)width * height * 4;
      }
    }

    public bool IsInterlacedWithFrameDoubling => false;


    public void Dispose() {
      if (_isDisposed) {
        return;
      }
      // The finally marks the player disposed even if a Dispose call throws, so a second Dispose
      // returns at once.
      try {
        _decoder.Dispose();
        _imagePool.Dispose();
      } finally {
        _isDisposed = true;
      }
    }
    public Ref<IVideoFrame>? GetFrameClosest(TimeSpan time, IVideoPlayer.VideoPlayerTransforms playerTransforms = default) {
      if (!_isLoaded) {
        throw new InvalidOperationException("VideoPlayer must be loaded before getting frames.");
      }
      // The frame gets a Share() of the image, and the using releases this method's own reference
      // when the method returns.
      using var image = GetImageClosest(time, playerTransforms, out var mediaTimeStart, out var mediaTimeEnd, out var processingTransforms, out var interlaced);
      if (image == null) {
        return null;
      }
      return new VideoFrame(image.Value.Share(), mediaTimeStart, mediaTimeEnd, processingTransforms, interlaced).Own<IVideoFrame>();
    }
    public unsafe Ref<NativeImage>? GetImageClosest(TimeSpan time, IVideoPlayer.VideoPlayerTransforms playerTransforms,
        out TimeSpan mediaTimeStart, out TimeSpan mediaTimeEnd, out ImageProcessingTransforms? processingTransforms, out InterlaceOptions interlaced) {
      if (!_isLoaded) {
        throw new InvalidOperationException("VideoPlayer must be loaded before getting frames.");
      }
      // A null AVFrame means no frame was found for the time; every out value is then reset and
      // null is returned.
      AVFrame* avFrame = _decoder.GetFrameClosest(time);
      if (avFrame == null) {
        mediaTimeStart = default;
        mediaTimeEnd = default;
        processingTransforms = null;
        interlaced = default;
        return null;
      }
      // This runs before processingTransforms is read, so the caller gets settings that match this
      // frame and the given transforms.
      UpdateTransformsIfNeeded(playerTransforms, avFrame);
      interlaced = GetInterlaceOptions(avFrame);
      // The start is the requested time, not the decoded frame's own timestamp, and the end stays
      // zero.
      mediaTimeStart = time;
      mediaTimeEnd = TimeSpan.Zero;
      processingTransforms = _cachedImageTransforms;
      // A missing or invalid sample aspect ratio, such as 0/1, falls back to square pixels
      // (Rational.One).
      var pixelAspectRatio = avFrame->sample_aspect_ratio.num > 0 && avFrame->sample_aspect_ratio.den > 0
          ? new Rational(avFrame->sample_aspect_ratio.num, avFrame->sample_aspect_ratio.den)
          : Rational.One;
      var imagePixelFormat = FFmpegPixelFormatHelper.GetImagePixelFormat((AVPixelFormat)avFrame->format);
      var colorSpace = avFrame->colorspace;
      var colorRange = avFrame->color_range;
      var imageMediaType = ImageMediaType.Cache.CreateCached(new ImageFormat(imagePixelFormat, (ColorRange)colorRange, (ColorSpace)colorSpace), new Size(avFrame->width, avFrame->height), false, pixelAspectRatio);
      var imageSize = FFNativeImageAVFrame.CreateSize(imageMediaType, avFrame);
      var imageDef = new NativeImageDef(imageMediaType, imageSize);
      // The pool image's size comes from the frame's format and dimensions, so frames of a
      // different shape get a different buffer.
      var nativeImage = _imagePool.GetObject(imageDef);
      FFNativeImageAVFrame.CopyFromAVFrame(avFrame, nativeImage.Value);
      // The pixels are already copied into the pooled image, so the AVFrame can go back to the
      // decoder.
      _decoder.FreeFrame(avFrame);
      return nativeImage;
    }

    public void Load(IProgress<double>? progress = null, CancellationToken cancellationToken = default) {
      // The rotation is reset before the decoder loads; if _decoder.Load throws, _isLoaded keeps
      // its old value.
      _rotation = 0;
      _decoder.Load(progress, cancellationToken);
      _isLoaded = true;
    }

    /// <summary>
    /// Gets a video frame by its index.
    /// </summary>
    /// <param name="frameIndex">The frame index to retrieve.</param>
    /// <returns>
    /// If the frame was found, an owned reference to the <see cref="IVideoFrame"/> object;
    /// otherwise, <c>null</c>.
    /// </returns>
    /// <exception cref="InvalidOperationException">
    /// Thrown if the player has not been loaded.
    /// </exception>
    public unsafe Ref<IVideoFrame>? GetFrameByIndex(Int32 frameIndex, IVideoPlayer.VideoPlayerTransforms playerTransforms = default) {
      if (!_isLoaded) {
        throw new InvalidOperationException("VideoPlayer must be loaded before getting frames.");
      }
      // Out-of-range indices return null rather than throw; before Load this check is never
      // reached.
      if (frameIndex < 0 || frameIndex >= FrameCount) {
        return null;
      }

      var frameToTime = _decoder.FrameToTime;
      if (frameToTime == null || !frameToTime.TryGetValue(frameIndex, out var timeTicks)) {
        return null;
      }

      var mediaStart = TimeSpan.FromTicks(timeTicks);
      AVFrame* avFrame = _decoder.GetFrame(frameIndex);
      if (avFrame == null) {
        return null;
      }

      // The finally returns the AVFrame to the decoder even if transform update or the copy
      // throws.
      try {
        UpdateTransformsIfNeeded(playerTransforms, avFrame);
        var interlaced = GetInterlaceOptions(avFrame);

        TimeSpan mediaEnd;
        // The end is the next frame's start. The last frame has no next entry, so it ends one
        // FrameDuration after it starts; at 25 fps that is 40 ms later.
        if (frameToTime.TryGetValue(frameIndex + 1, out var nextTimeTicks)) {
          mediaEnd = TimeSpan.FromTicks(nextTimeTicks);
        } else {
          mediaEnd = mediaStart + FrameDuration;
        }
        var pixelAspectRatio = avFrame->sample_aspect_ratio.num > 0 && avFrame->sample_aspect_ratio.den > 0
            ? new Rational(avFrame->sample_aspect_ratio.num, avFrame->sample_aspect_ratio.den)
            : Rational.One;
        var imagePixelFormat = FFmpegPixelFormatHelper.GetImagePixelFormat((AVPixelFormat)avFrame->format);
        var colorSpace = avFrame->colorspace;
        var colorRange = avFrame->color_range;
        var imageMediaType = ImageMediaType.Cache.CreateCached(new ImageFormat(imagePixelFormat, (ColorRange)colorRange, (ColorSpace)colorSpace), new Size(avFrame->width, avFrame->height), false, pixelAspectRatio);
        var imageSize = FFNativeImageAVFrame.CreateSize(imageMediaType, avFrame);
        var imageDef = new NativeImageDef(imageMediaType, imageSize);
        var nativeImage = _imagePool.GetObject(imageDef);
        FFNativeImageAVFrame.CopyFromAVFrame(avFrame, nativeImage.Value);
        // The pooled image passes straight to the VideoFrame without Share(), so the frame becomes
        // its owner.
        return new VideoFrame(nativeImage, mediaStart, mediaEnd, _cachedImageTransforms, interlaced).Own<IVideoFrame>();
      } finally {
        _decoder.FreeFrame(avFrame);
      }
    }

    /// <summary>
    /// Both getters call this, and _cachedImageTransforms is rebuilt only on a change, so repeated
    /// calls with the same inputs reuse one settings object.
    /// </summary>
    private unsafe void UpdateTransformsIfNeeded(IVideoPlayer.VideoPlayerTransforms playerTransforms, AVFrame* avFrame) {
      // Check if player transforms changed
      if (!playerTransforms.Equals(_cachedPlayerTransforms)) {
        _cachedPlayerTransforms = playerTransforms;
        _transformsNeedUpdate = true;
      }

      // Check if frame interlacing status changed
      int currentInterlaced = (avFrame->flags & 8) != 0 ? 1 : 0;
      // The cache starts at -1, so the first frame always counts as a change, whatever its flag.
      if (currentInterlaced != _cachedInterlacedFrameStatus) {
        _cachedInterlacedFrameStatus = currentInterlaced;
        _transformsNeedUpdate = true;
      }

      // Recompute transforms only when needed
      if (_transformsNeedUpdate) {
        _cachedImageTransforms = new ImageProcessingTransforms();

        // Default player transforms mean none were asked for, so only the file rotation is applied
        // and flip and mirror stay off.
        if (_cachedPlayerTransforms != default) {
          _cachedImageTransforms = _cachedImageTransforms with {
            RotateFilter = new VideoRotateFilter(_rotation + _cachedPlayerTransforms.Rotation),
            Flip = _cachedPlayerTransforms.Flip,
            Mirror = _cachedPlayerTransforms.Mirror,
          };
        } else {
          _cachedImageTransforms = _cachedImageTransforms with {
            RotateFilter = new VideoRotateFilter(_rotation),
          };
        }

        // A deinterlace filter is added only for interlaced frames. Its field order comes from bit
        // value 16, set meaning top field first, and it outputs one frame per input frame.
        if (_cachedInterlacedFrameStatus != 0) {
          bool isTopFieldFirst = (avFrame->flags & 16) != 0;
          _cachedImageTransforms = _cachedImageTransforms with {
            DeinterlaceFilter = new VideoDeinterlaceFilter() {
              FieldOrder = isTopFieldFirst ? VideoDeinterlaceFieldOrderEnum.TopFieldFirst : VideoDeinterlaceFieldOrderEnum.BottomFieldFirst,
              OutputMode = VideoDeinterlaceOutputModeEnum.OutputOneFramePerFrame,
            }
          };
        }
        // Cleared here, so later calls skip the rebuild until a player transform or the interlace
        // bit changes.
        _transformsNeedUpdate = false;
      }
    }
    /// <summary>
    /// Reads each frame afresh, without the cache, using the same two flag bits as
    /// UpdateTransformsIfNeeded.
    /// </summary>
    private static unsafe InterlaceOptions GetInterlaceOptions(AVFrame* avFrame) {
      bool isInterlaced = (avFrame->flags & 8) != 0;
      bool isTopFieldFirst = (avFrame->flags & 16) != 0;
      return new InterlaceOptions {
        Interlaced = isInterlaced,
        FieldOrder = isTopFieldFirst ? VideoInterlacedMode.TopFieldFirst : VideoInterlacedMode.BottomFieldFirst,
      };
    }
  }
}
