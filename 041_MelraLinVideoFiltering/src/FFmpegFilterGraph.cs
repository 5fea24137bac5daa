using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SharpDX.Direct3D11;
using MelraLin.Video.Core;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.FFmpeg.Filtering;
using MelraLin.Video.FFmpeg.Utils;
using MelraLin.Utils.Types;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.FFmpeg.Interop;
using MotionCatalyst.Logging;
using FFmpeg.AutoGen.Bindings.DllImport;
using TelnoRen.Utilities.Ref;
using NativeImage = MelraLin.Video.Core.NativeImage;

namespace MelraLin.Video.Filtering;

/// <summary>
/// Runs one FFmpeg filter graph built from a description. Push source frames, then call TryReceive
/// until it returns false.
/// </summary>
public sealed class FFmpegFilterGraph : IDisposable
{
    private readonly FFFilterVideo _filter;

    private readonly object _lock;
    private bool _disposed;

    // NEW: This whole thing with FFmpeg filter complexes is actually fairly difficult, in the general case.
    //         For now we only support "removing aspect ratio by scaling" and transforms on 1 video format is supported.
    // We could add the capability to add encoding in the transform. But it's not being used and will just
    // make this whole thing even more complicated.
    public FFmpegFilterGraph(FFmpegFilterGraphDescription description)
    {
        _lock = new object();
        Description = description;

        Log.Video.Trace($"Filter graph description: {Description}");
        // The pixel aspect ratio becomes a fraction with both terms at most INT_MAX, e.g. 1.5
        // becomes 3/2.
        var rational = ffmpeg.av_d2q((double)Description.SrcMediaType.PixelAR, ffmpeg.INT_MAX);

        // The first destination format whose color space differs from NonWide sets the output
        // color space. The same rule applies to color range and Mpeg. NonWide and Mpeg are used
        // when DstVideoFormats is null.
        var colorSpace = description.DstVideoFormats?.FirstOrDefault(f => f.ColorSpace != ColorSpace.NonWide).ColorSpace ?? ColorSpace.NonWide;
        var range = description.DstVideoFormats?.FirstOrDefault(f => f.ColorRange != ColorRange.Mpeg).ColorRange ?? ColorRange.Mpeg;

        // We currently do not allow for an aspect ratio change in transform filters, only for the scale filter
        // It's possible to add the parameters for that, but the resulting video format must be known elsewhere then, as it must be able to
        // be used by other filters.
        var filterString = FFFilterVideo.CreateFilterString(Description.Transforms,
            Description.SrcMediaType.Size,
            Description.SrcMediaType.ImageFormat.ColorRange, Description.SrcMediaType.ImageFormat.ColorSpace,
            colorSpace, range,
            vflip: false, swapUv: false,
            Description.ScaleToRemoveAspectRatio,
            CropAlignment(Description.SrcMediaType.ImageFormat.PixelFormat));
           
        Log.Video.Info($"With filterstring: {filterString}");
        
        // The graph reads input timestamps in AV_TIME_BASE_Q, i.e. units of 1/1000000 second.
        _filter = new FFFilterVideo(filterString, Description.SrcMediaType.Size, Description.SrcMediaType.ImageFormat, libavutil.AV_TIME_BASE_Q,
            rational,
            Description.DstVideoFormats);
        OutputTimeBase = _filter.OutTimeBase.ToRational();
    }

    /// <summary>
    /// Bayer formats get Unknown alignment. Every other format uses its own chroma alignment.
    /// </summary>
    internal static ChromaAlignment CropAlignment(ImagePixelFormatEnum srcPixelFormat)
    {
        // Crop takes rects as input and requires its input rects to be aligned to chroma
        // output rect sizes will also be aligned to chroma
        // So we need to emit chroma alignment on the format
        return srcPixelFormat.IsBayerFormat()
            ? ChromaAlignment.Unknown
            : srcPixelFormat.GetChromaAlignment();
    }

    /// <summary>
    /// The finalizer only marks the graph disposed. The filter is released only through Dispose().
    /// </summary>
    ~FFmpegFilterGraph()
    {
        Dispose(false);
    }

    public FFmpegFilterGraphDescription Description { get; private set; }

    public ImageMediaType OutputMediaType => _filter.OutputMediaType;
    public Rational OutputTimeBase { get; private set; }
    public int SWScaleQuality { get; private set; }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool isDisposing)
    {
        // The lock makes concurrent Dispose calls release the filter at most once.
        lock (_lock)
        {
            try
            {
                if (!_disposed)
                {
                    if (isDisposing)
                    {
                        _filter.Dispose();
                    }
                }
            }
            finally
            {
                // Set in finally, so a filter that throws while disposing is not disposed again.
                _disposed = true;
            }
        }
    }

    /// <summary>
    /// Try feed an input sample into the filtergraph
    /// </summary>
    /// <param name="srcSample">Input sample. Ownership transfers to this method.</param>
    public unsafe void Push(Ref<IVideoFrame> srcSample)
    {
        // This method releases the sample on return. The wrapper below takes its own shared
        // reference.
        using var ownership = srcSample;

        // A mismatched media type is only logged, and the frame is still pushed.
        if (!srcSample.Value.MediaType.Equals(Description.SrcMediaType))
        {
            Log.Video.Warn("Can not render, srcSample.InputMediaType != _srcMediaType");
        }

        var inTimescale = _filter.InTimeBase;
        
        using var srcFrame = new AVFrameWrapper(srcSample.Share(), inTimescale);

        _filter.Push(srcFrame.AVFrame);
    }

    /// <summary>
    /// Get an output sample, if possible.
    /// </summary>
    /// <param name="outFrame"></param>
    /// <returns></returns>
    public unsafe bool TryReceive([MaybeNullWhen(false)] out Ref<IVideoFrame>? outFrame)
    {
        var inTimebase = _filter.InTimeBase;
        AVFrame* outAvFrame;
        AVRational outTimescale;

        if (_filter.Receive(out outAvFrame, out outTimescale))
        {
            try
            {
                // Timestamps go from the graph's output time base back to the input one, e.g. 3000
                // at 1/90000 becomes 33333 at 1/1000000. Frames without a timestamp keep
                // AV_NOPTS_VALUE.
                if (outAvFrame->pts != ffmpeg.AV_NOPTS_VALUE)
                {
                    outAvFrame->pts = ffmpeg.av_rescale_q(outAvFrame->pts, outTimescale, inTimebase);
                }
                
                // The finally block unreferences and frees outAvFrame on every path, including
                // after this frame is built from it.
                outFrame = Ref.Own(VideoFrameAV.Ref(outAvFrame, inTimebase, null) as IVideoFrame);
                return true;
            }
            finally
            {
                ffmpeg.av_frame_unref(outAvFrame);
                ffmpeg.av_frame_free(&outAvFrame);
            }
        }

        // When the filter yields no frame, outFrame is null.
        outFrame = null;
        return false;
    }
}
