using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.FFmpeg.Filtering;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.FFmpeg;

/// <summary>
/// Generates test frames from an FFmpeg source filter (e.g. "testsrc2") through a filter graph
/// whose sink delivers the requested pixel format. Frames are pulled one by one; with a render rate
/// above zero CreateFrame paces them to that rate, and with an output stream every frame is also
/// written to it as packed raw video.
/// </summary>
public sealed unsafe class TestVideoFrameGeneratorFFmpegFilterChain : ITestVideoFrameGenerator, ITestImageGenerator
{
    private readonly FFmpegFilterGraphSource _graph;
    private readonly ImageProcessingTransforms _imageProcessingTransforms;
    private readonly int _renderFps;
    private readonly Stream _outputStream;
    private readonly Stopwatch _renderClock = new Stopwatch();
    private long _framesCreated;
    private bool _disposed;

    /// <param name="filterName">Source filter name, e.g. "testsrc2".</param>
    /// <param name="filterOptions">Options of the source filter, e.g. from <see cref="TestSrc2Args"/>.</param>
    /// <param name="imageProcessingTransforms">Transforms attached to every frame (may be null).</param>
    /// <param name="pixelFormat">Pixel format of the generated frames.</param>
    /// <param name="renderFps">Frames per second CreateFrame is paced to; 0 generates as fast as possible.</param>
    /// <param name="outputStream">When not null, receives every generated frame as packed raw video.</param>
    public TestVideoFrameGeneratorFFmpegFilterChain(
        string filterName,
        string filterOptions,
        ImageProcessingTransforms imageProcessingTransforms,
        ImagePixelFormatEnum pixelFormat,
        int renderFps,
        Stream outputStream)
    {
        ArgumentNullException.ThrowIfNull(filterName);
        if (renderFps < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(renderFps));
        }

        _graph = new FFmpegFilterGraphSource(filterName, filterOptions ?? string.Empty, null, pixelFormat);
        _imageProcessingTransforms = imageProcessingTransforms;
        _renderFps = renderFps;
        _outputStream = outputStream;
    }

    /// <summary>
    /// Source options for "testsrc2": frame size, frame rate and sample aspect ratio, e.g.
    /// "size=1920x1080:rate=60:sar=1/1".
    /// </summary>
    public static string TestSrc2Args(Size size, int fps, Rational sampleAspectRatio)
    {
        // A zero aspect ratio (unknown) is written as square pixels.
        var sar = sampleAspectRatio.Numerator == 0 || sampleAspectRatio.Denominator == 0
            ? "1/1"
            : FormattableString.Invariant($"{sampleAspectRatio.Numerator}/{sampleAspectRatio.Denominator}");
        return FormattableString.Invariant($"size={size.Width}x{size.Height}:rate={fps}:sar={sar}");
    }

    public ITestImageGenerator ImageGenerator => this;

    public ImageMediaType MediaType => _graph.OutputMediaType;

    public Ref<IVideoFrame> CreateFrame(TimeSpan? overrideTimeStart = null)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        var avFrame = PullFrame();
        WriteToOutput(avFrame);
        // VideoFrameAV owns the frame from here and frees it with the last reference.
        return Ref.Own<IVideoFrame>(VideoFrameAV.Own(avFrame, _graph.OutTimeBase, _imageProcessingTransforms, overrideTimeStart));
    }

    /// <summary>
    /// The next image of the source; frame index and time are those of the source filter, the
    /// arguments do not move it.
    /// </summary>
    public Ref<NativeImage> CreateImage(int frameIndex, TimeSpan time)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        var avFrame = PullFrame();
        WriteToOutput(avFrame);
        var frame = VideoFrameAV.Own(avFrame, _graph.OutTimeBase, _imageProcessingTransforms, time);
        return Ref.OwnWith(frame.Image, frame);
    }

    private AVFrame* PullFrame()
    {
        WaitForRenderTime();
        var avFrame = _graph.TryPull();
        if (avFrame == null)
        {
            throw new FFmpegException("The test source filter delivered no frame");
        }

        _framesCreated++;
        return avFrame;
    }

    // With a render rate, frame n is not handed out before n / renderFps seconds after the first.
    private void WaitForRenderTime()
    {
        if (_renderFps <= 0)
        {
            return;
        }

        if (!_renderClock.IsRunning)
        {
            _renderClock.Start();
            return;
        }

        var due = TimeSpan.FromSeconds((double)_framesCreated / _renderFps);
        var wait = due - _renderClock.Elapsed;
        if (wait > TimeSpan.Zero)
        {
            Thread.Sleep(wait);
        }
    }

    private void WriteToOutput(AVFrame* avFrame)
    {
        if (_outputStream == null)
        {
            return;
        }

        var format = (AVPixelFormat)avFrame->format;
        var size = ffmpeg.av_image_get_buffer_size(format, avFrame->width, avFrame->height, 1);
        if (size < 0)
        {
            throw new FFmpegException(size, nameof(ffmpeg.av_image_get_buffer_size));
        }

        var buffer = new byte[size];
        var data = new global::FFmpeg.AutoGen.byte_ptrArray4();
        var linesize = new global::FFmpeg.AutoGen.int_array4();
        for (uint i = 0; i < 4; i++)
        {
            data[i] = avFrame->data[i];
            linesize[i] = avFrame->linesize[i];
        }

        fixed (byte* dst = buffer)
        {
            var ret = global::FFmpeg.AutoGen.ffmpeg.av_image_copy_to_buffer(dst, size, data, linesize, format, avFrame->width, avFrame->height, 1);
            if (ret < 0)
            {
                throw new FFmpegException(ret, "av_image_copy_to_buffer");
            }
        }

        _outputStream.Write(buffer, 0, size);
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        _graph.Dispose();
    }
}
