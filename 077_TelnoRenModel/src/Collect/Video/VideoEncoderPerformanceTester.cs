/*
 * Times how long an encoder profile takes to encode a synthetic clip. GenerateImages must be
 * awaited first; it renders frames from the FFmpeg testsrc2 filter as 10-bit YUV 4:2:0 and holds
 * them. GetFrames then hands out shared references to that buffer. EncodeWithFileSize encodes the
 * given frames into a temporary file and reports progress as a fraction of the planned frame
 * count. It returns the encode time with the output size, and the file is removed afterward.
 * Dispose releases the generator and the held frames.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Collect.Video.Capture;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.IO;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Encoding;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.Common;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities.Ref;

namespace TelnoRen.Model.Collect.Video;

public sealed class VideoEncoderPerformanceTester : IVideoEncoderPerformanceTester
{
    private readonly IApplicationPaths _applicationPaths;
    private readonly int _fps;
    private readonly TestVideoFrameGeneratorFFmpegFilterChain _imageGenerator;
    private readonly int _totalFrames;
    private RefArray<IVideoFrame>? _frames;
    private readonly VideoFramesEncoderFactory _videoFramesEncoderFactory;

    public VideoEncoderPerformanceTester(int fps,
        int seconds,
        Size size,
        IApplicationPaths applicationPaths,
        VideoFramesEncoderFactory videoFramesEncoderFactory)
    {
        _fps = fps;
        _applicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
        _videoFramesEncoderFactory = videoFramesEncoderFactory;
        var opts = TestVideoFrameGeneratorFFmpegFilterChain.TestSrc2Args(
            size,
            fps,
            Rational.One);
        this._imageGenerator = new TestVideoFrameGeneratorFFmpegFilterChain(
            filterName: "testsrc2",
            filterOptions: opts,
            imageProcessingTransforms: null,
            pixelFormat: ImagePixelFormatEnum.YUV420P10,
            renderFps: 0,
            outputStream: null);
        // For example, 30 fps for 10 s gives 300 frames. This value is both the number of frames
        // generated and the denominator for progress.
        this._totalFrames = fps * seconds;
    }

    public ImageMediaType MediaType => this._imageGenerator.MediaType;

    public void Dispose()
    {
        _imageGenerator.Dispose();
        _frames?.Dispose();
    }

    public async Task<TimeSpan> Encode(
        RefArray<IVideoFrame> frames,
        IVideoEncoderProfile encoderProfile,
        IProgress<double> progress,
        CancellationToken ct)
    {
        var result = await EncodeWithFileSize(frames, encoderProfile, progress, ct);
        return result.Elapsed;
    }

    public async Task<(TimeSpan Elapsed, long FileSizeBytes)> EncodeWithFileSize(
        RefArray<IVideoFrame> frames,
        IVideoEncoderProfile encoderProfile,
        IProgress<double> progress,
        CancellationToken ct)
    {
        // The finally block disposes the temporary output whether encoding succeeds, fails or is
        // cancelled.
        var tempFileVideoOutput = new TemporaryFile(
            new FileInfo(Path.Combine(_applicationPaths.TempDir.FullName, Path.GetTempFileName())),
            false);
        try
        {
            // Uses the same container format as VideoCaptureFileEncoder, and a time base for the
            // tester's fixed frame rate.
            var containerFormat = VideoCaptureFileEncoder.ContainerFormat;
            using var encoder = _videoFramesEncoderFactory.CreateInstance(
                tempFileVideoOutput.TempFile,
                containerFormat,
                new VideoStreamSetup(
                    this._imageGenerator.MediaType,
                    TimeBaseConfig.ForFixedFrameRate(_fps)),
                null,
                encoderProfile.EncoderOptions,
                null);
            // Turns the encoder's frame number into a fraction; frame 150 of 300 reports 0.5.
            var progressTransform =
                progress.CreateTransformProgress(
                    (int frameNum) => frameNum / (double)_totalFrames);
            // The stopwatch starts after the encoder is created, so the file and encoder setup is
            // not counted in Elapsed.
            var sw = new Stopwatch();
            sw.Start();
            await encoder.EncodeFramesAsync(
                frames.Share(),
                TimeSpan.Zero,
                progressTransform,
                ct);
            sw.Stop();
            // FileInfo caches its attributes, so without Refresh the length could be stale. A file
            // that does not exist reports size 0.
            tempFileVideoOutput.TempFile.Refresh();
            long fileSize = tempFileVideoOutput.TempFile.Exists
                ? tempFileVideoOutput.TempFile.Length
                : 0;
            return (sw.Elapsed, fileSize);
        }
        finally
        {
            tempFileVideoOutput.Dispose();
        }
    }

    public async Task GenerateImages(CancellationToken ct)
    {
        // Generation runs on the thread pool, and the token goes to both Task.Run and the
        // generator. ToArray builds every frame before anything is stored.
        var frames = await Task.Run(() => new RefArray<IVideoFrame>(_imageGenerator.GenerateList(_totalFrames, ct).ToArray()), ct);
        this._frames = frames;
    }
    public RefArray<IVideoFrame> GetFrames()
    {
        // Calling this before GenerateImages has finished throws.
        if (this._frames is null) throw new InvalidOperationException("You must generate the images first");
        // Each call returns another shared handle. The tester keeps its own reference and releases
        // it in Dispose.
        return this._frames.Value.Share();
    }
}
