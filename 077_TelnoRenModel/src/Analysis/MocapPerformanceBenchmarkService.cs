/*
 * Measures how fast the motion-capture person detector processes frames on a chosen execution
 * provider and preprocessing strategy. The constructor builds the filter chain factory, shader
 * compiler, runtime model and provider config once. Each RunBenchmarkAsync call then runs on a
 * pool thread: it picks a preprocessor, loads or paints a test image, builds a detector sized to
 * the batch, warms it up and averages timed trials. The result is frames per second, and progress
 * is reported after each trial. After Dispose releases the runtime model, a run throws
 * ObjectDisposedException.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Core;
using MelraLin.Video.Core.ML;
using MelraLin.Video.Filtering;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.Filtering.Extensions;
using MelraLin.Video.ML.Preprocessing;
using MelraLin.Video.ML.Base;
using MelraLin.Video.ML.Person;
using MelraLin.Utils.Types;
using MelraLin.Video.Windows;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities.Ref;
using EffectSystem = MelraLin.Video.Filtering.DirectX.EffectSystem;

namespace TelnoRen.Model.Analysis;

public sealed partial class MocapPerformanceBenchmarkService : IMocapPerformanceBenchmarkService, IDisposable
{
    /// <summary>
    /// Durations are wall-clock seconds checked before each batch, so a loop ends only after the
    /// batch that crosses the limit has finished. ScoreCutoff is the detection score threshold
    /// passed to every detect call.
    /// </summary>
    private const double WarmupDurationSeconds = 1.0;
    private const double TrialDurationSeconds = 2.0;
    private const int NumTrials = 2;
    private const double ScoreCutoff = 0.5;

    private readonly VideoFilterChainFactory _filterChainFactory;
    private readonly IShaderCompiler _shaderCompiler;
    private readonly OnnxRuntimeModel _onnxRuntimeModel;
    private readonly ExecutionProviderConfig _epConfig;
    private readonly FileInfo _testImagePath;
    private bool _isDisposed;

    public MocapPerformanceBenchmarkService(
        IApplicationPaths applicationPaths,
        ExecutionProviderEnum executionProvider)
    {
        _filterChainFactory = new VideoFilterChainFactory(applicationPaths);
        _shaderCompiler = EffectSystem.ShaderCompiler.Get(applicationPaths);
        _onnxRuntimeModel = new OnnxRuntimeModel(applicationPaths);
        _epConfig = new ExecutionProviderConfig(executionProvider, false);

        // Find test image
        _testImagePath = FindTestImage(applicationPaths);
    }

    /// <summary>
    /// Looks in the data directory, then the images directory. When neither file exists it returns
    /// the data directory path, whose Exists is false, so LoadOrGenerateTestImage paints a
    /// synthetic image instead.
    /// </summary>
    private static FileInfo FindTestImage(IApplicationPaths applicationPaths)
    {
        // Try data directory first
        var dataImagePath = Path.Combine(applicationPaths.DataDir.FullName, "benchmark_test_image.jpg");
        if (File.Exists(dataImagePath))
            return new FileInfo(dataImagePath);

        // Try images directory
        var imagesPath = Path.Combine(applicationPaths.ImagesDir.FullName, "benchmark_test_image.jpg");
        if (File.Exists(imagesPath))
            return new FileInfo(imagesPath);

        // Fall back to the data directory path
        return new FileInfo(Path.Combine(applicationPaths.DataDir.FullName, "benchmark_test_image.jpg"));
    }

    public async Task<double> RunBenchmarkAsync(int batchSize, string strategyName, bool skipD2DCopy, IProgress<double>? progress = null, CancellationToken ct = default)
    {
        // Passing ct to Task.Run cancels the task without running it when cancellation is already
        // requested. Otherwise cancellation is seen by the loops' checks between batches.
        return await Task.Run(() => RunBenchmarkInternal(batchSize, strategyName, skipD2DCopy, progress, ct), ct);
    }

    /// <summary>
    /// Only the exact string "ZeroCopy" selects zero-copy, and any other name yields
    /// EffectChainGPU. Zero-copy with CUDA or TensorRT gives ZeroCopyCUDA. Any other provider
    /// throws, and the exception surfaces through the awaited task.
    /// </summary>
    internal static MelraLin.Video.ML.Preprocessing.PreprocessorTypeEnum SelectPreprocessorType(
        string strategyName,
        ExecutionProviderEnum provider)
    {
        if (strategyName != "ZeroCopy")
        {
            return MelraLin.Video.ML.Preprocessing.PreprocessorTypeEnum.EffectChainGPU;
        }

        return provider switch
        {
            ExecutionProviderEnum.TensorRT or
            ExecutionProviderEnum.CUDA
                => MelraLin.Video.ML.Preprocessing.PreprocessorTypeEnum.ZeroCopyCUDA,

            _ => throw new NotSupportedException(
                $"Zero-copy preprocessing is only benchmarked on CUDA and TensorRT, not on {provider}.")
        };
    }

    /// <summary>
    /// Runs the person detector of the motion-capture pipeline on batches of the test image:
    /// one warmup, then NumTrials timed trials; returns the mean frames per second.
    /// </summary>
    private double RunBenchmarkInternal(int batchSize, string strategyName, bool skipD2DCopy, IProgress<double>? progress, CancellationToken ct)
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);
        var preprocessorType = SelectPreprocessorType(strategyName, _epConfig.Provider);
        // Only the zero-copy preprocessors have a pipelined (split begin/end) variant.
        var usePipelining = preprocessorType != PreprocessorTypeEnum.EffectChainGPU;
        var preprocessorFactory = new PreprocessorFactory(_filterChainFactory, _shaderCompiler, preprocessorType,
            usePipelining: usePipelining, skipD2DCopy: skipD2DCopy);

        // The image and the detector are disposed when the run ends, including after cancellation
        // or an exception.
        using var testImage = LoadOrGenerateTestImage();
        using var service = new PersonDetectorService(preprocessorFactory, _onnxRuntimeModel, PersonDetectModelDefinition.Default,
            _epConfig, false, batchSize, batchSize);
        // Holds one default transform per batch slot; every batch reuses the same array.
        var transforms = Enumerable.Repeat(ImageProcessingTransforms.Default, batchSize).ToArray();

        RunWarmup(service, testImage, batchSize, transforms, usePipelining, ct);

        // Example: trials of 301.2 and 298.8 fps give (301.2 + 298.8) / 2 = 300.0 fps. Progress
        // reports 0.5 after the first trial and 1.0 after the second.
        var totalFps = 0.0;
        for (int trial = 0; trial < NumTrials; trial++)
        {
            totalFps += RunSingleTrial(service, testImage, batchSize, transforms, usePipelining, ct);
            progress?.Report((trial + 1) / (double)NumTrials);
        }

        var fps = totalFps / NumTrials;
        Log.Model.Info($"Mocap benchmark {strategyName} on {_epConfig.Provider}, batch {batchSize}: {fps:F1} fps");
        return fps;
    }

    /// <summary>
    /// Runs the same call pattern as a trial for WarmupDurationSeconds and discards the results, so
    /// one-time setup costs stay out of the timed trials.
    /// </summary>
    private void RunWarmup(
        PersonDetectorService service,
        Ref<NativeImage> testImage,
        int batchSize,
        ImageProcessingTransforms[] transforms,
        bool usePipelining,
        CancellationToken ct)
    {
        var stopwatch = Stopwatch.StartNew();

        while (stopwatch.Elapsed.TotalSeconds < WarmupDurationSeconds)
        {
            ct.ThrowIfCancellationRequested();

            var batchInputs = CreateBatch(testImage, batchSize)
                .ToArray();

            // The split begin/end path also needs the service to report support; otherwise the
            // loop falls back to a single DetectBatch call.
            if (usePipelining && service.IsPipeliningSupported)
            {
                service.BeginPreprocessBatch(
                    new RefArray<NativeImage>(batchInputs),
                    transforms);
                service.EndPreprocessAndDetectBatch(batchSize, ScoreCutoff);
            }
            else
            {
                service.DetectBatch(
                    new RefArray<NativeImage>(batchInputs),
                    transforms,
                    ScoreCutoff);
            }
        }
    }

    /// <summary>
    /// Returns frames per second for one trial. It divides by the measured elapsed time rather than
    /// TrialDurationSeconds, because the last batch can end past the limit. Example: 150 batches of
    /// 4 finishing at 2.02 s give 600 / 2.02 ≈ 297 fps.
    /// </summary>
    private double RunSingleTrial(
        PersonDetectorService service,
        Ref<NativeImage> testImage,
        int batchSize,
        ImageProcessingTransforms[] transforms,
        bool usePipelining,
        CancellationToken ct)
    {
        var framesProcessed = 0;
        var stopwatch = Stopwatch.StartNew();

        while (stopwatch.Elapsed.TotalSeconds < TrialDurationSeconds)
        {
            ct.ThrowIfCancellationRequested();

            var batchInputs = CreateBatch(testImage, batchSize)
                .ToArray();

            if (usePipelining && service.IsPipeliningSupported)
            {
                service.BeginPreprocessBatch(
                    new RefArray<NativeImage>(batchInputs),
                    transforms);
                service.EndPreprocessAndDetectBatch(batchSize, ScoreCutoff);
            }
            else
            {
                service.DetectBatch(
                    new RefArray<NativeImage>(batchInputs),
                    transforms,
                    ScoreCutoff);
            }

            framesProcessed += batchSize;
        }

        stopwatch.Stop();

        return framesProcessed / stopwatch.Elapsed.TotalSeconds;
    }

    private static Ref<NativeImage>[] CreateBatch(
        Ref<NativeImage> sourceImage,
        int batchSize)
    {
        // Every slot shares a reference to the one image rather than holding its own pixels, so
        // building a batch allocates no pixel data.
        var batch = new Ref<NativeImage>[batchSize];
        for (int i = 0; i < batchSize; i++)
        {
            // Each batch entry shares the one source image.
            batch[i] = sourceImage.Share();
        }
        return batch;
    }

    /// <summary>
    /// A load failure is logged and replaced by the synthetic image, so a run does not fail just
    /// because the file cannot be read.
    /// </summary>
    private Ref<NativeImage> LoadOrGenerateTestImage()
    {
        var bitmapFile = _testImagePath;

        if (bitmapFile.Exists)
        {
            try
            {
                return bitmapFile.LoadImage().Own();
            }
            catch (Exception ex)
            {
                Log.Model.Warn(ex, $"Failed to load test image from {bitmapFile.FullName}, generating synthetic image");
            }
        }

        return GenerateSyntheticTestImage();
    }

    /// <summary>
    /// Paints a 1920x1080 24-bit gradient into a bitmap and wraps that bitmap as a NativeImage with
    /// unspecified range and color space.
    /// </summary>
    private static Ref<NativeImage> GenerateSyntheticTestImage()
    {
        // Create a 1920x1080 synthetic test image
        var bitmap = new System.Drawing.Bitmap(1920, 1080, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

        // Fill with gradient color pattern (simulating video frame)
        var rect = new System.Drawing.Rectangle(0, 0, 1920, 1080);
        var bitmapData = bitmap.LockBits(rect, System.Drawing.Imaging.ImageLockMode.WriteOnly, bitmap.PixelFormat);

        unsafe
        {
            try
            {
                var ptr = (byte*)bitmapData.Scan0;
                var stride = bitmapData.Stride;

                for (int y = 0; y < 1080; y++)
                {
                    for (int x = 0; x < 1920; x++)
                    {
                        // Rows are addressed by stride, which can exceed 1920 * 3 because of row
                        // padding. Each pixel takes three bytes in B, G, R order.
                        var offset = y * stride + x * 3;
                        // Create gradient pattern
                        ptr[offset] = (byte)((x * 255) / 1920);         // B
                        ptr[offset + 1] = (byte)((y * 255) / 1080);   // G
                        // Red peaks at (1919 + 1079) * 127 / 3000 = 126, and blue and green each
                        // peak at 254, so every value fits in a byte.
                        ptr[offset + 2] = (byte)(((x + y) * 127) / 3000); // R
                    }
                }
            }
            finally
            {
                // Unlocking in finally releases the locked bits even if writing fails.
                bitmap.UnlockBits(bitmapData);
            }
        }

        // Convert to NativeImage
        var imageFormat = new ImageFormat(
            bitmap.PixelFormat.GetImagePixelFormatFromImagingPixelFormat(),
            ColorRange.UNSPECIFIED,
            ColorSpace.Unspecified);

        var mediaType = ImageMediaType.Cache.CreateCached(
            imageFormat,
            new Size(bitmap.Size.Width, bitmap.Size.Height),
            false,
            default);

        return new NativeImageBitmap(
            bitmap.Own(),
            mediaType,
            System.Drawing.Imaging.ImageLockMode.ReadOnly).Own<NativeImage>();
    }

    /// <summary>
    /// Disposes only the runtime model; repeated calls return early.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _onnxRuntimeModel.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
