/*
 * Wraps a native FFmpeg AVFrame as an IVideoFrame. The constructor derives the image media type
 * from the frame's pixel format, size, colour range, colour space and aspect ratio. It then wraps
 * the frame in a shared Ref image whose owned disposable frees the AVFrame, and turns pts into
 * start and end times. Ref clones the caller's frame first, Own takes the pointer itself, and
 * Clone re-clones with a new start time. Equality compares transforms, image, media type, times
 * and interlacing.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.FFmpeg.Utils;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.FFmpeg;

public sealed unsafe class VideoFrameAV : IVideoFrame, IDisposable
{
    private readonly Ref<NativeImage> _image;
    private readonly AVRational _inTimeBase;
    private AVFrame* _avFrame;
    
    private VideoFrameAV(AVFrame* avFrame, AVRational inTimeBase, 
        ImageProcessingTransforms imageProcessingTransforms, 
        TimeSpan? overrideTimeStart = null, TimeSpan? overrideTimeEnd = null)
    {
        _inTimeBase = inTimeBase;
        

        _avFrame = avFrame;
        
        // Catches a null pointer, including a failed av_frame_clone from Ref or Clone, before any
        // field of the frame is read.
        if (_avFrame == null)
        {
            throw new FFmpegException("av_frame_clone");
        }

        ColorRange range = (ColorRange)avFrame->color_range;
        ColorSpace space = (ColorSpace)avFrame->colorspace;

        var imagePixelFormat = FFmpegPixelFormatHelper.GetImagePixelFormat((AVPixelFormat) avFrame->format); 
        var size = new MelraLin.Utils.Types.Size(avFrame->width, avFrame->height);
        // Range and space are passed by ref, so the values used in the ImageFormat can differ from
        // the frame's own fields.
        imagePixelFormat.GuessDetails(size, ref space, ref  range);
        
        var imageFormat = new ImageFormat(imagePixelFormat, range, space);
        MediaType = ImageMediaType.Cache.CreateCached(imageFormat, size, false, ParseAspect(avFrame));
        // When the last share of the image is released, av_frame_free frees the frame and sets
        // _avFrame to null.
        _image = FFNativeImageAVFrame.Create(MediaType, _avFrame)
            .OwnWith( Disposable.Create(() =>
            {
                ffmpeg.av_frame_free(ref _avFrame);
            }));
        MediaTimeStart = overrideTimeStart ?? AVFrameWrapper.PtsToTime(avFrame->pts, inTimeBase);
        // Without an override, the end is the start plus one time-base unit, for example 40 ms for
        // a 1/25 base.
        MediaTimeEnd =  overrideTimeEnd ?? MediaTimeStart + AVFrameWrapper.PtsToTime(1, inTimeBase);
        ProcessingTransforms = imageProcessingTransforms;
    }

    private static MelraLin.Utils.Types.Rational ParseAspect(AVFrame* avFrame)
    {
        // A zero numerator is FFmpeg's "unknown" aspect ratio, reported here as a default
        // Rational.
        if(avFrame->sample_aspect_ratio.num != 0)
            return new MelraLin.Utils.Types.Rational(avFrame->sample_aspect_ratio.num, avFrame->sample_aspect_ratio.den);
        return default;
    }
    
    public static VideoFrameAV Ref(AVFrame* avFrame, AVRational inTimeBase, ImageProcessingTransforms imageProcessingTransforms = null)
    {
        // av_frame_clone references the same data buffers rather than copying pixels, so the
        // caller keeps and must still free its own frame.
        return new VideoFrameAV(ffmpeg.av_frame_clone(avFrame), inTimeBase, imageProcessingTransforms);
    }

    /// <summary>
    /// Takes ownership of the provided AVFrame unless on error
    /// </summary>
    /// <param name="avFrame"></param>
    /// <param name="inTimeBase"></param>
    /// <returns></returns>
    public static VideoFrameAV Own(AVFrame* avFrame, AVRational inTimeBase,
        ImageProcessingTransforms imageProcessingTransforms = null, 
        TimeSpan? overrideTimeStart = null, TimeSpan? overrideTimeEnd = null)
    {
        return new VideoFrameAV(avFrame, inTimeBase, imageProcessingTransforms, overrideTimeStart, overrideTimeEnd);
    }
    
    public NativeImage Image => _image.Value;
    
    public InterlaceOptions Interlaced { get; private set; }
    
    public TimeSpan MediaTimeEnd { get; }
    
    public TimeSpan MediaTimeStart { get; }
    
    public ImageMediaType MediaType { get; }

    public ImageProcessingTransforms ProcessingTransforms { get; }

    private bool _isDisposed;

    /// <summary>
    /// Releases this frame's reference to the image; the AVFrame is freed when the last reference
    /// is released. Later calls do nothing.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed) return;
        _isDisposed = true;
        _image.Dispose();
    }

    public static bool operator ==(VideoFrameAV left, VideoFrameAV right) => object.Equals(left, right);

    public static bool operator !=(VideoFrameAV left, VideoFrameAV right) =>  !object.Equals(left, right);

    public IVideoFrame Clone(TimeSpan offset)
    {
        // The offset becomes the new start time, and the end is recomputed as that offset plus one
        // time-base unit; the transforms carry over.
        return new VideoFrameAV(ffmpeg.av_frame_clone(_avFrame), _inTimeBase, ProcessingTransforms, offset);
    }

    public Ref<NativeImage> ShareImage()
    {
        // Each share holds the image, and with it the AVFrame, alive until that share is disposed,
        // even after this frame's Dispose.
        return _image.Share();
    }

    public bool Equals(IVideoFrame other)
    {
        // The default comparer lets either transforms value be null; the image is compared through
        // its Value rather than the Ref.
        return other is not null &&
               EqualityComparer<ImageProcessingTransforms>.Default.Equals(ProcessingTransforms, other.ProcessingTransforms) &&
               Image.Equals(other.Image) &&
               Equals(MediaType, other.MediaType) &&
               MediaTimeStart.Equals(other.MediaTimeStart) &&
               MediaTimeEnd.Equals(other.MediaTimeEnd) &&
               Interlaced.Equals(other.Interlaced);
    }
    
    public override bool Equals(object obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        // Requires the exact runtime type, so another IVideoFrame implementation with equal data
        // does not compare equal through this overload.
        return obj.GetType() == GetType() && Equals((IVideoFrame)obj);
    }

    public override int GetHashCode() =>
        HashCode.Combine(_image, MediaTimeEnd, MediaTimeStart, MediaType,
            ProcessingTransforms, Interlaced);
}
