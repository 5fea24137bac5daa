/*
 * Plays a video file by decoding frames through an FFMS2-based decoder and returning them as
 * pooled native images, each with rotation, flip, mirror and deinterlace settings attached. Load
 * must run first: it reads the first video stream's rotation and interlace flags from MediaInfo
 * and then loads the decoder; the frame methods throw before that. Each frame request takes a lock
 * and fetches the decoder frame. It rebuilds the cached processing transforms when the player
 * transforms or the frame's interlaced flag change, then copies the pixels into an image from the
 * pool. GetFrameClosest wraps GetImageClosest, and GetFrameByIndex adds start and end times taken
 * from the decoder's frame-to-time map.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.FFMS2.Interop;
using MelraLin.Video.MediaInfo;
using MelraLin.Utils.Types;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Ref;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using MelraLin.Video.Core.Playback;
using static MelraLin.Video.FFMS2.Interop.FFMS2;
using FFmpeg.AutoGen.Bindings.DllImport;

namespace MelraLin.Video.FFMS2;

public sealed partial class VideoPlayerFFMS2 : IDisposable, IVideoPlayer
{
    /// <summary>
    /// Supplies the images that decoded pixels are copied into; each image this class returns is
    /// taken from here, and the pool is disposed along with the player.
    /// </summary>
    private readonly NativeImageRefPool _imagePool;
    private readonly FFNativeImageAllocator _nativeImageAllocator = new(allocator: null);
    private readonly VideoDecoderFFMS2 _decoder;
    private readonly FileInfo _file;
    /// <summary>
    /// Set in Dispose even when one of the dispose calls throws, so a later Dispose returns at once
    /// without retrying.
    /// </summary>
    private bool _isDisposed;
    /// <summary>
    /// Last player transforms seen; compared with Equals on each frame to decide whether the cached
    /// image transforms must be rebuilt.
    /// </summary>
    private IVideoPlayer.VideoPlayerTransforms _cachedPlayerTransforms;
    private bool _isLoaded;
    private bool _mediaInfoIsInterlaced;
    private bool _mediaInfoIsTopFieldFirst;
    private int _rotation;
    private ImageProcessingTransforms _cachedImageTransforms = new ImageProcessingTransforms();
    /// <summary>
    /// Last InterlacedFrame value read from a decoded frame; -1 until the first frame is read.
    /// </summary>
    private int _cachedInterlacedFrameStatus = -1;
    /// <summary>
    /// Starts true so that the first frame always builds the image transforms; cleared after each
    /// rebuild.
    /// </summary>
    private bool _transformsNeedUpdate = true;

    /// <summary>
    /// Held across decoding, the transform update and the pixel copy, so the decoder and the cached
    /// transform fields are used by one caller at a time.
    /// </summary>
    private readonly System.Threading.Lock _frameLock = new();

    public MediaInfoHelper? MediaInfoHelper { get; private set; }

    /// <summary>
    /// Gets the estimated frame size in bytes based on media info.
    /// Assumes BGRA format (4 bytes per pixel).
    /// </summary>
    public long EstimatedFrameSizeBytes
    {
        get
        {
            // Returns 0 before Load or when there is no video stream. Uses MediaInfo's first
            // stream size rather than the decoded frame, e.g. 1920 x 1080 x 4 = 8,294,400 bytes;
            // the cast to long before multiplying keeps large sizes from overflowing int.
            if (!_isLoaded || MediaInfoHelper == null || MediaInfoHelper.VideoStreams.Count < 1)
                return 0;
            
            var stream = MediaInfoHelper.VideoStreams[0];
            var width = (int)stream.Width;
            var height = (int)stream.Height;
            
            // Assume BGRA format (4 bytes per pixel)
            return (long)width * height * 4L;
        }
    }

    public VideoPlayerFFMS2(FileInfo file)
    {
        _file = file;

        _imagePool = new NativeImageRefPool(_nativeImageAllocator, false);

        _decoder = new VideoDecoderFFMS2(file, true);

    }

    public TimeSpan Duration => _decoder.Duration;
    public Rational Resolution => _decoder.Resolution;
    public SortedDictionary<int, long> FrameToTime => _decoder.FrameToTime;
    public SortedDictionary<long, int> TimeToFrame => _decoder.TimeToFrame;

    public void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            // The decoder is disposed first, then the pool; MediaInfoHelper is null if Load never
            // ran, hence the null check.
            _decoder.Dispose();
            _imagePool.Dispose();

            MediaInfoHelper?.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public unsafe Ref<IVideoFrame>? GetFrameClosest(
        TimeSpan time,
        IVideoPlayer.VideoPlayerTransforms playerTransforms = default)
    {
        if (!_isLoaded)
            throw new InvalidOperationException("VideoPlayer must be loaded before getting frames.");

        // The out frameDuration receives mediaTimeEnd, which GetImageClosest sets to
        // TimeSpan.Zero. The using releases this method's Ref to the image, while the VideoFrame
        // keeps the reference made by Share.
        using var image = GetImageClosest(time, playerTransforms, out var cachedTime, out var frameDuration,
            out ImageProcessingTransforms imageTransforms, out InterlaceOptions imageInterlaceOptions);

        return image == null
            ? null
            : new VideoFrame(image.Value.Share(), cachedTime, frameDuration, imageTransforms, imageInterlaceOptions).Own<IVideoFrame>();
    }


    /// <summary>
    /// Unlike GetImageClosest, this takes no lock and leaves the cached transforms untouched.
    /// </summary>
    private unsafe Ref<NativeImage>? GetRawImageAt(TimeSpan time)
    {
        var frame = _decoder.GetFrameClosest(time);
        if ((nuint)(nint)frame == 0u) return null;

        return CreateNativeImageFromFrame(frame);
    }
    
    /// <summary>
    /// Returns null for an index outside 0 to NumFrames - 1 or when the decoder yields no frame;
    /// like GetRawImageAt, it takes no lock and updates no transforms.
    /// </summary>
    private unsafe Ref<NativeImage>? GetRawImageByIndex(int frameIndex)
    {
        var frameCount = _decoder.VideoProps->NumFrames;
        if (frameIndex < 0 || frameIndex >= frameCount) return null;

        var frame = _decoder.GetFrame(frameIndex);
        if ((nuint)(nint)frame == 0u) return null;

        return CreateNativeImageFromFrame(frame);
    }

    private unsafe Ref<NativeImage> CreateNativeImageFromFrame(FFMS_Frame* ffmsFrame)
    {
        var sar = new Rational(_decoder.VideoProps->SARNum, _decoder.VideoProps->SARDen);
        // A 0/1 sample aspect ratio is replaced with 1/1 (square pixels); any other pair,
        // including 0 over another denominator, is passed through unchanged.
        if (_decoder.VideoProps->SARNum == 0 && _decoder.VideoProps->SARDen == 1)
            sar = Rational.One;

        // Pixel format, color space and color range come from the decoded frame itself, and the
        // size is the frame's encoded width and height.
        var fmt = FFmpegPixelFormatHelper.GetImagePixelFormat((AVPixelFormat)ffmsFrame->EncodedPixelFormat);
        var colorSpace = FFMS2Extensions.ToOurColorSpace((FFMS_ColorSpaces)ffmsFrame->ColorSpace);
        var colorRange = FFMS2Extensions.ToOurColorRange((FFMS_ColorRanges)ffmsFrame->ColorRange);
        var imageFormat = new ImageFormat(fmt, colorRange, colorSpace);
        var imageMediaType = ImageMediaType.Cache.CreateCached(imageFormat,
            new Size(ffmsFrame->EncodedWidth, ffmsFrame->EncodedHeight), false, sar);

        // Create NativeImage from FFMS2 frame
        using var nativeImageRef = NativeImageFactoryFFMS2.Create(imageMediaType, ffmsFrame);

        // The wrapper over the decoder's frame is disposed when this method returns, so the pixels
        // are copied into a pool image of the same media type and size, and the caller owns that
        // pooled Ref.
        var def = new NativeImageDef(imageMediaType, nativeImageRef.Size);
        var clone = _imagePool.GetObject(def);

        _nativeImageAllocator.CopyImage(nativeImageRef, clone.Value);

        return clone;
    }
    public bool IsInterlacedWithFrameDoubling { get; private set; }

    public void Load(IProgress<double> progress = null, CancellationToken cancellationToken = default)
    {
        // Assigned before the stream check, so if Load throws here, the helper is still disposed
        // later by Dispose.
        MediaInfoHelper = new MediaInfoHelper(_file);
        
        if (MediaInfoHelper.VideoStreams.Count < 1)
            throw new NotSupportedException(
                "This file is not supported as it does not have any video streams")
                .AddData(_file);

        // Extract MediaInfo rotation and interlace properties
        ExtractMediaInfoProperties();

        // Load the decoder
        _decoder.Load(progress, cancellationToken);

        // Set only after the decoder has finished loading; if that throws or is cancelled, the
        // player stays unloaded and the frame methods keep throwing.
        _isLoaded = true;
    }
    
    /// <summary>
    /// Extracts rotation and interlace metadata from MediaInfo.
    /// </summary>
    private void ExtractMediaInfoProperties()
    {
        // Reads only the first video stream; IsInterlacedWithFrameDoubling follows MediaInfo's
        // flag, not the per-frame FFMS2 flag.
        if (MediaInfoHelper?.VideoStreams.Count > 0)
        {
            var videoStream = MediaInfoHelper.VideoStreams[0];
            _rotation = (int)videoStream.Rotation;
            
            _mediaInfoIsInterlaced = videoStream.IsInterlaced;
            _mediaInfoIsTopFieldFirst = videoStream.IsTopFieldFirst;
            IsInterlacedWithFrameDoubling = _mediaInfoIsInterlaced;
            
            Log.Video.Debug(
                $"VideoPlayerFFMS2: MediaInfo - Rotation={_rotation}, " +
                $"ScanType={videoStream.ScanType ?? "(null)"}, " +
                $"ScanOrder={videoStream.ScanOrder ?? "(null)"}, " +
                $"IsScanOrderKnown={videoStream.IsScanOrderKnown}, " +
                $"IsInterlaced={_mediaInfoIsInterlaced}, " +
                $"IsTopFieldFirst={_mediaInfoIsTopFieldFirst}");
        }
    }

    /// <summary>
    /// Updates transforms based on the current frame's interlaced status.
    /// Only recreates transforms when the interlaced status changes.
    /// </summary>
    private unsafe void UpdateTransformsIfNeeded(
        IVideoPlayer.VideoPlayerTransforms playerTransforms,
        FFMS_Frame* ffmsFrame)
    {
        // Check if player transforms changed
        if (!playerTransforms.Equals(_cachedPlayerTransforms))
        {
            _cachedPlayerTransforms = playerTransforms;
            _transformsNeedUpdate = true;
        }

        // Check if interlaced status changed (per-frame from FFMS2)
        var frameInterlaced = ffmsFrame->InterlacedFrame;
        // Any change of the frame's interlaced flag forces a rebuild. A change of TopFieldFirst
        // alone does not, so the cached field order stays that of the frame that triggered the
        // last rebuild.
        if (frameInterlaced != _cachedInterlacedFrameStatus)
        {
            Log.Video.Trace($"VideoPlayerFFMS2: InterlacedFrame status changed from {_cachedInterlacedFrameStatus} to {frameInterlaced}, TopFieldFirst={ffmsFrame->TopFieldFirst}");
            _cachedInterlacedFrameStatus = frameInterlaced;
            _transformsNeedUpdate = true;
        }

        // Recreate transforms only when needed
        if (_transformsNeedUpdate)
        {
            // Starts from a fresh transform set on each rebuild, so no filter from an earlier
            // build carries over.
            _cachedImageTransforms = new ImageProcessingTransforms();

            // With default player transforms, only the metadata rotation applies. Otherwise the
            // two rotations are added, e.g. 90 from MediaInfo and 180 requested passes 270 to the
            // filter, and flip and mirror come from the player.
            if (_cachedPlayerTransforms != default)
            {
                _cachedImageTransforms = _cachedImageTransforms with
                {
                    RotateFilter = new VideoRotateFilter(_rotation + _cachedPlayerTransforms.Rotation),
                    Flip = _cachedPlayerTransforms.Flip,
                    Mirror = _cachedPlayerTransforms.Mirror
                };
            }
            else
            {
                _cachedImageTransforms = _cachedImageTransforms with
                {
                    RotateFilter = new VideoRotateFilter(_rotation)
                };
            }

            // Add deinterlacing filter if content is interlaced
            if (_cachedInterlacedFrameStatus != 0)
            {
                // FFMS2 detected interlacing - use frame-accurate field order
                var fieldOrder = ffmsFrame->TopFieldFirst != 0
                    ? VideoDeinterlaceFieldOrderEnum.TopFieldFirst
                    : VideoDeinterlaceFieldOrderEnum.BottomFieldFirst;
                
                // Reached for any nonzero InterlacedFrame; the decoder's per-frame field order is
                // used and MediaInfo is not consulted.
                Log.Video.Info($"VideoPlayerFFMS2: Interlaced content detected (FFMS2) - setting DeinterlaceFilter with FieldOrder={fieldOrder}, OutputMode=DoubleFramerate");
                _cachedImageTransforms = _cachedImageTransforms with
                {
                    DeinterlaceFilter = new VideoDeinterlaceFilter
                    {
                        FieldOrder = fieldOrder,
                        OutputMode = VideoDeinterlaceOutputModeEnum.DoubleFramerate
                    }
                };
            }
            else if (_mediaInfoIsInterlaced)
            {
                // MediaInfo detected interlacing
                var fieldOrder = _mediaInfoIsTopFieldFirst
                    ? VideoDeinterlaceFieldOrderEnum.TopFieldFirst
                    : VideoDeinterlaceFieldOrderEnum.BottomFieldFirst;
                
                // Fallback for when the decoder reports the frame as progressive but MediaInfo
                // marks the stream as interlaced; the field order then comes from MediaInfo.
                Log.Video.Info($"VideoPlayerFFMS2: Interlaced content detected (MediaInfo) - setting DeinterlaceFilter with FieldOrder={fieldOrder}, OutputMode=DoubleFramerate");
                _cachedImageTransforms = _cachedImageTransforms with
                {
                    DeinterlaceFilter = new VideoDeinterlaceFilter
                    {
                        FieldOrder = fieldOrder,
                        OutputMode = VideoDeinterlaceOutputModeEnum.DoubleFramerate
                    }
                };
            }
            else
            {
                // Neither source reports interlacing, so any earlier deinterlace filter is cleared
                // explicitly.
                _cachedImageTransforms = _cachedImageTransforms with
                {
                    DeinterlaceFilter = null
                };
            }

            _transformsNeedUpdate = false;
        }
    }

    private unsafe InterlaceOptions GetInterlaceOptions(FFMS_Frame* ffmsFrame)
    {
        // Same precedence as the deinterlace filter, but computed from the current frame on every
        // call rather than cached, so the field order follows each frame's TopFieldFirst.
        if (ffmsFrame->InterlacedFrame != 0)
        {
            return new InterlaceOptions()
            {
                Interlaced = true,
                FieldOrder = ffmsFrame->TopFieldFirst != 0
                    ? VideoInterlacedMode.TopFieldFirst
                    : VideoInterlacedMode.BottomFieldFirst
            };
        }
        
        // If MediaInfo says interlaced but FFMS2 doesn't, trust MediaInfo
        if (_mediaInfoIsInterlaced)
        {
            return new InterlaceOptions()
            {
                Interlaced = true,
                FieldOrder = _mediaInfoIsTopFieldFirst
                    ? VideoInterlacedMode.TopFieldFirst
                    : VideoInterlacedMode.BottomFieldFirst
            };
        }

        // Neither source reports interlacing, so the default InterlaceOptions are returned.
        return default;
    }

    public unsafe int FrameCount
    {
        get
        {
            if (!_isLoaded) return 0;
            return (int)_decoder.VideoProps->NumFrames;
        }
    }

    /// <summary>
    /// Nominal duration of one frame from the frame rate; zero before Load or for an undefined rate.
    /// </summary>
    public TimeSpan FrameDuration
    {
        get
        {
            // _decoder.Resolution is read here as a frame rate, numerator over denominator; a zero
            // in either part yields zero. E.g. 30000/1001 is about 29.97 fps, giving about 33.37
            // ms per frame.
            if (!_isLoaded || _decoder.Resolution.Denominator == 0 || _decoder.Resolution.Numerator == 0)
                return TimeSpan.Zero;

            double frameRate = (double)_decoder.Resolution.Numerator / _decoder.Resolution.Denominator;
            return TimeSpan.FromSeconds(1.0 / frameRate);
        }
    }

    /// <summary>
    /// The frame nearest to time as a pooled image. The requested time is reported as the start and
    /// the end is left at zero; the transforms and interlace options are those of the decoded frame.
    /// </summary>
    public unsafe Ref<NativeImage>? GetImageClosest(
        TimeSpan time,
        IVideoPlayer.VideoPlayerTransforms playerTransforms,
        out TimeSpan mediaTimeStart,
        out TimeSpan mediaTimeEnd,
        out ImageProcessingTransforms? processingTransforms,
        out InterlaceOptions interlaced)
    {
        if (!_isLoaded)
            throw new InvalidOperationException("VideoPlayer must be loaded before getting frames.");

        // Released when the method returns, after the copy into the pool image, because the
        // decoder's frame pointer is read up to that point.
        using var _ = _frameLock.EnterScope();

        var frame = _decoder.GetFrameClosest(time);
        if ((nuint)(nint)frame == 0u)
        {
            mediaTimeStart = default;
            mediaTimeEnd = default;
            processingTransforms = null;
            interlaced = default;
            return null;
        }

        UpdateTransformsIfNeeded(playerTransforms, frame);
        interlaced = GetInterlaceOptions(frame);
        // The requested time, not the frame's own timestamp, is reported as the start.
        mediaTimeStart = time;
        mediaTimeEnd = TimeSpan.Zero;
        processingTransforms = _cachedImageTransforms;

        return CreateNativeImageFromFrame(frame);
    }

    /// <summary>
    /// The frame with this index, from its indexed start to the next frame's start (the last frame
    /// lasts one nominal frame duration); null for an index outside the file.
    /// </summary>
    public unsafe Ref<IVideoFrame>? GetFrameByIndex(int frameIndex, IVideoPlayer.VideoPlayerTransforms playerTransforms = default)
    {
        if (!_isLoaded)
            throw new InvalidOperationException("VideoPlayer must be loaded before getting frames.");

        // The index and time lookups run before the lock is taken; an index that is missing from
        // FrameToTime returns null even when it is in range.
        if (frameIndex < 0 || frameIndex >= FrameCount)
            return null;

        var frameToTime = _decoder.FrameToTime;
        if (frameToTime == null || !frameToTime.TryGetValue(frameIndex, out var timeTicks))
            return null;

        using var _ = _frameLock.EnterScope();

        var frame = _decoder.GetFrame(frameIndex);
        if ((nuint)(nint)frame == 0u)
            return null;

        UpdateTransformsIfNeeded(playerTransforms, frame);
        var interlaced = GetInterlaceOptions(frame);

        var mediaStart = TimeSpan.FromTicks(timeTicks);
        // The end is the next frame's start; the last frame has no successor and gets its start
        // plus FrameDuration. E.g. frame 0 at 0 ticks and frame 1 at 400,000 ticks spans 0 to 40
        // ms.
        var mediaEnd = frameToTime.TryGetValue(frameIndex + 1, out var nextTimeTicks)
            ? TimeSpan.FromTicks(nextTimeTicks)
            : mediaStart + FrameDuration;

        // The pooled image Ref passes straight to the VideoFrame, together with the cached
        // transforms that were just refreshed under the lock.
        var image = CreateNativeImageFromFrame(frame);
        return new VideoFrame(image, mediaStart, mediaEnd, _cachedImageTransforms, interlaced).Own<IVideoFrame>();
    }
}
