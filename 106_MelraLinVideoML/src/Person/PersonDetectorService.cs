using Emgu.CV;
using Emgu.CV.CvEnum;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Person;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.ML.Base;
using MelraLin.Video.ML.Helpers;
using MelraLin.Video.ML.Preprocessing;
using Microsoft.ML.OnnxRuntime;
using TelnoRen.Utilities.Ref;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Size = MelraLin.Utils.Types.Size;

namespace MelraLin.Video.ML.Person;

public sealed class PersonDetectorService : IPersonDetectorService, IDisposable
{
    private readonly Lazy<IPreprocessor> _preprocessorLazy;
    private IPreprocessor Preprocessor => _preprocessorLazy.Value;
    private readonly OnnxRuntimeModel _onnxRuntimeModel;
    private MelraLin.Video.Core.ML.ExecutionProviderConfig _epConfig;
    public PersonDetectModelDefinition ModelDefinition { get; }
    private readonly int _batchSize;
    private readonly int _trtOptBatchSize;
    private bool _isDisposed;
    private IInferenceSessionWrapper? _inferenceSession;
    private readonly PersonOutputBase _output;
    private readonly RunOptions _runOptions;
    private readonly Func<InferenceOptions, IInferenceSessionWrapper>? _sessionFactory;
    private readonly bool _hasAccessCoordinator;

    public PersonDetectorService(
        IPreprocessorFactory preprocessorFactory,
        OnnxRuntimeModel onnxRuntimeModel,
        PersonDetectModelDefinition personDetectionModelDefinition,
        MelraLin.Video.Core.ML.ExecutionProviderConfig epConfig,
        bool hasAccessCoordinator = false,
        int batchSize = 1,
        int trtOptBatchSize = 1)
    {
        _onnxRuntimeModel = onnxRuntimeModel;
        _epConfig = epConfig;
        _batchSize = batchSize;
        _trtOptBatchSize = trtOptBatchSize;
        _hasAccessCoordinator = hasAccessCoordinator;

        ModelDefinition = personDetectionModelDefinition;
        var outputFormat = new ImageFormat(personDetectionModelDefinition.InputFormat, ColorRange.Full, ColorSpace.BT601);

        _preprocessorLazy = new Lazy<IPreprocessor>(() => preprocessorFactory.Create(
            personDetectionModelDefinition.VideoNormalizationFilter,
            outputFormat,
            ModelDefinition.InputResolution,
            ModelDefinition.InputShape(batchSize),
            ModelDefinition.InputTensorType
        ));

        _runOptions = new RunOptions();
        // Pass batch size so output tensors are sized correctly
        _output = ModelDefinition.CreateOutput(batchSize);
    }

    // Routes session acquisition through a factory instead of the ONNX runtime model
    internal PersonDetectorService(
        IPreprocessorFactory preprocessorFactory,
        PersonDetectModelDefinition personDetectionModelDefinition,
        MelraLin.Video.Core.ML.ExecutionProviderConfig epConfig,
        Func<InferenceOptions, IInferenceSessionWrapper> sessionFactory,
        int batchSize = 1)
        : this(preprocessorFactory, null!, personDetectionModelDefinition, epConfig, false, batchSize, 1)
    {
        _sessionFactory = sessionFactory;
    }

    /// <summary>
    /// Builds the session ahead of the first Detect so setup cost and setup errors surface here
    /// rather than during inference.
    /// </summary>
    public Task InitializeAsync()
    {
        return Task.Run(() =>
        {
            try
            {
                GetInferenceSession();
            }
            catch (Exception)
            {
                // Recover from partial failure
                _inferenceSession?.Dispose();
                // Clears any half-built session so a later call starts over instead of reusing a
                // broken one.
                _inferenceSession = null;
                throw;
            }
        });
    }

    public List<PersonDetectionResult> Detect(Ref<NativeImage> image, ImageProcessingTransforms? imageTransforms, double scoreCutoff)
    {
        using var _ = image; // Dispose input image ref

        var imageProcessingTransforms = imageTransforms ?? ImageProcessingTransforms.Default;

        // Apply the mirror/rotate transforms to the media size to get the size the results refer to
        var imageSize = ImageSizeHelpers.GetImageSizeAfterTransforms(image.Value.MediaType.Size, imageProcessingTransforms);

        // Calculate the resize rectangle in MODEL OUTPUT space (after resize filter)
        // The resize filter happens AFTER CORE transforms in the preprocessing pipeline
        var resizedRect = MelraLin.Video.Filtering.DirectX.EffectSystem.ResizeHelpers.CalculateSize(
            image.Value.MediaType.Size, // Start with original media size (before CORE transforms)
            ModelDefinition.InputResolution, // Model input resolution (after CORE transforms)
            ModelDefinition.VideoResizeFilter.KeepAspect,
            ModelDefinition.VideoResizeFilter.Center);

        // The preprocess step sits inside the retried action, so each retry after a rebuild
        // preprocesses again with the current preprocessor.
        InferenceRunner.RunWithSessionRebuild(
            GetInferenceSession,
            session =>
            {
                // Share hands the preprocessor its own reference; the outer using still releases
                // the caller's reference when Detect returns.
                using var preprocessResult = Preprocess(image.Share(), imageProcessingTransforms);
                session.Run(_runOptions, session.InputNames, [preprocessResult.Value], session.OutputNames, _output.Output, _onnxRuntimeModel);
            },
            OnInferenceFailed,
            ModelDefinition.Name);

        // Single-image path: one size and one rectangle, and only batch slot 0 is read, even when
        // the model batch size is larger.
        var results2 = _output.Postprocess(new[] { imageSize }, scoreCutoff, new[] { resizedRect });

        return results2[0];
    }

    /// <summary>
    /// Processes a batch of images through preprocessing → ML inference → postprocessing
    /// Returns one list of PersonDetectionResult per image in batch
    /// </summary>
    public List<PersonDetectionResult>[] DetectBatch(RefArray<NativeImage> images, ImageProcessingTransforms[]? imageTransforms, double scoreCutoff)
    {
        // Taking ownership here means the caller must not use the images again after the call;
        // Share passes references on to preprocessing.
        using var _ = images; // Dispose input image refs

        // single conversion
        var imageProcessingTransformsArray = imageTransforms ?? images.Select(_ => ImageProcessingTransforms.Default).ToArray();

        // Calculate resize rectangles in MODEL OUTPUT space for each image
        // The resize filter happens AFTER CORE transforms in the preprocessing pipeline
        var resizedRects = new RectangleF[images.Length];
        var imageSizes = new Size[images.Length];

        // Sizes and rectangles are computed before inference so postprocessing maps boxes back to
        // each frame's post-transform size.
        for (int i = 0; i < images.Length; i++)
        {
            // Apply CORE transforms to get the size after transforms
            var imageSize = ImageSizeHelpers.GetImageSizeAfterTransforms(images[i].Value.MediaType.Size, imageProcessingTransformsArray[i]);

            imageSizes[i] = imageSize;

            // Calculate resize rectangle in MODEL OUTPUT space using original frame dimensions.
            resizedRects[i] = MelraLin.Video.Filtering.DirectX.EffectSystem.ResizeHelpers.CalculateSize(
                images[i].Value.MediaType.Size, // Original media dimensions — ResizeHelpers scales to MODEL space
                ModelDefinition.InputResolution, // Target model input dimensions (after CORE transforms)
                ModelDefinition.VideoResizeFilter.KeepAspect,
                ModelDefinition.VideoResizeFilter.Center);
        }

        InferenceRunner.RunWithSessionRebuild(
            GetInferenceSession,
            session =>
            {
                using var preprocessResult = PreprocessBatch(images.Share(), imageProcessingTransformsArray);
                session.Run(_runOptions, session.InputNames, [preprocessResult.Value], session.OutputNames, _output.Output, _onnxRuntimeModel);
            },
            OnInferenceFailed,
            ModelDefinition.Name);

        // Results come back per batch slot from the shared output tensors, so DetectBatch calls on
        // one instance must not overlap.
        return _output.Postprocess(imageSizes, scoreCutoff, resizedRects);
    }

    /// <summary>
    /// Preprocesses an image for model input
    /// Returns an OrtValue tensor ready for inference
    /// </summary>
    public Ref<OrtValue> Preprocess(Ref<NativeImage> image, ImageProcessingTransforms imageTransforms)
    {
        using var _ = image; // Dispose input image ref
        // Apply the stored video resize filter from ModelDefinition (defined once in model definition)
        return Preprocessor.PreprocessAndConvertToOrtValue(image.Share(), imageTransforms with
        {
            ResizeFilter = ModelDefinition.VideoResizeFilter,
            NormalizationFilter = ModelDefinition.VideoNormalizationFilter,
        });
    }

    /// <summary>
    /// Invalidates the inference session after an inference failure.
    /// The session is disposed so it will be recreated on the next inference or warmup call.
    /// If a fallback execution provider is available, it is used for the next rebuild.
    /// </summary>
    private void OnInferenceFailed(Exception error)
    {
        _inferenceSession?.Dispose();
        _inferenceSession = null;

        // When no fallback is returned the same provider is kept, so the next call rebuilds on the
        // provider that just failed.
        if (ExecutionProviderFallback.AfterFailure(_epConfig, error) is { } fallbackConfig)
        {
            global::MotionCatalyst.Logging.Log.Video.Warn(error,
                $"{ModelDefinition.Name}: inference on {_epConfig.Provider} failed and cannot recover on that provider. Rebuilding the session on {fallbackConfig.Provider} for the rest of this run.");
            // This fallback persists for the life of this instance; the original config is not
            // restored.
            _epConfig = fallbackConfig;
        }
    }

    private IInferenceSessionWrapper GetInferenceSession()
    {
        lock (this)
        {
            // A disposed instance throws instead of creating a new session that nothing would
            // dispose.
            ObjectDisposedException.ThrowIf(_isDisposed, this);

            // Invalidate session if marked as invalid (e.g. by external failure)
            if (_inferenceSession?.IsInvalidated == true)
            {
                // A session marked invalid elsewhere is dropped here, so the next step builds a
                // fresh one.
                _inferenceSession.Dispose();
                _inferenceSession = null;
            }

            if (_inferenceSession is not null)
            {
                return _inferenceSession;
            }
        }

        // Get CUDA stream from preprocessor for IOBinding GPU buffers
        var cudaStreamHandle = Preprocessor is IPreprocessorZeroCopy zeroCopy ? zeroCopy.CudaStream : nint.Zero;

        var iOptions = new InferenceOptions(
            ModelDefinition,
            _epConfig,
            BatchSize: _batchSize,
            HasAccessCoordinator: _hasAccessCoordinator,
            EnableIOBinding: false, // Keep CPU input to preserve contract: caller may release CPU buffer after Detect() returns
            CudaStream: cudaStreamHandle
        );

        // Create the session outside the lock
        var session = _sessionFactory?.Invoke(iOptions) ?? _onnxRuntimeModel.GetInferenceSession(iOptions);

        // Second check after building: Dispose or another thread may have run while the session
        // was created without the lock, so both cases are handled before publishing.
        lock (this)
        {
            if (_isDisposed)
            {
                session.Dispose();
                throw new ObjectDisposedException(GetType().FullName);
            }

            // If another thread created the session while we were building, dispose ours and use theirs
            if (_inferenceSession is not null)
            {
                // Only one session is ever kept; the losing thread disposes its own copy so no
                // native session leaks.
                session.Dispose();
                return _inferenceSession;
            }

            _inferenceSession = session;

            // Wire DML command queue into zero-copy preprocessor so preprocessing shares the same async queue as inference
            if (Preprocessor is IPreprocessorZeroCopy zeroCopy2 && zeroCopy2.IsZeroCopyAvailable
                && _epConfig.Provider == ExecutionProviderEnum.DirectML)
            {
                var dmlQueue = _onnxRuntimeModel.GetDirectMLCommandQueue(iOptions);
                if (dmlQueue is not null)
                {
                    zeroCopy2.SetDmlCommandQueue(dmlQueue);
                    global::MotionCatalyst.Logging.Log.Video.Debug("Wired DML command queue into zero-copy preprocessor");
                }
            }

            return _inferenceSession;
        }
    }

    public Ref<OrtValue> PreprocessBatch(RefArray<NativeImage> images, ImageProcessingTransforms[] imageTransforms)
    {
        using var _ = images; // Dispose input image refs
        // Apply the stored video resize filter from ModelDefinition to each image's transforms
        var transformsWithResize = new ImageProcessingTransforms[images.Length];
        for (int i = 0; i < images.Length; i++)
        {
            transformsWithResize[i] = imageTransforms[i] with
            {
                ResizeFilter = ModelDefinition.VideoResizeFilter,
                NormalizationFilter = ModelDefinition.VideoNormalizationFilter,
            };
        }

        return Preprocessor.PreprocessAndConvertToOrtValue(images.Share(), transformsWithResize);
    }


    /// <summary>
    /// Post-processes F32 ONNX inference results into PersonDetectionResult lists
    /// </summary>
    public static List<PersonDetectionResult>[] PostprocessF32(
        IReadOnlyCollection<OrtValue> outputs,
        Size[] originalSizes,
        RectangleF[] resizedRect,
        int numDetectionsPerBatch,
        double scoreThreshold = 0.50f,
        int maxOutputBoxesPerClass = 200,
        double iouThreshold = 0.6,
        int preTopK = 5000,
        int afterTopK = 100)
    {
        // The tensors are read by position, boxes first and then labels; any other output count is
        // rejected.
        if (outputs.Count != 2)
            throw new InvalidOperationException("Expected 2 outputs from the model");

        // Outputs are: boxes: [batch, detections, 4], labels: [batch, detections, 1]
        var outputs1 = outputs.ElementAt(0);
        var outputs2 = outputs.ElementAt(1);

        var output1 = outputs1.GetTensorDataAsSpan<float>();
        var output2 = outputs2.GetTensorDataAsSpan<float>();

        // Example with the defaults: up to 5000 candidates go into NMS at IoU 0.6, and at most 100
        // boxes per image are kept.
        return PoseUtils.PostprocessNMS(
                        output1,
                        output2,
                        originalSizes,
                        resizedRect,
                        numDetectionsPerBatch,
                        scoreThreshold,
                        maxOutputBoxesPerClass,
                        iouThreshold,
                        preTopK,
                        afterTopK);
    }


    public void Dispose()
    {
        // Fast path without the lock; a second Dispose after completion returns at once.
        if (_isDisposed)
        {
            return;
        }

        lock (this)
        {
            try
            {
                _inferenceSession?.Dispose();
                _runOptions.Dispose();

                // The preprocessor is disposed only if it was created, so disposing never forces
                // the lazy factory to run.
                if (_preprocessorLazy.IsValueCreated)
                    _preprocessorLazy.Value.Dispose();

                _output.Dispose();
            }
            finally
            {
                // Set in finally so a failing resource dispose still leaves the instance marked
                // disposed and later calls throw.
                _isDisposed = true;
            }
        }
    }

    /// <summary>
    /// Checks if pipelining is supported by the preprocessor
    /// </summary>
    public bool IsPipeliningSupported => Preprocessor is IPreprocessorPipelined pipelined && pipelined.IsPipeliningEnabled;

    /// <summary>
    /// Begins asynchronous preprocessing of a batch of images
    /// </summary>
    public void BeginPreprocessBatch(RefArray<NativeImage> images, ImageProcessingTransforms[]? imageTransforms)
    {
        // Checked before the using, so the images are not disposed when pipelining is unsupported.
        if (Preprocessor is not IPreprocessorPipelined pipelined)
            throw new InvalidOperationException("Pipelining is not supported by this preprocessor");

        using var _ = images; // Dispose input image refs

        var imageProcessingTransformsArray = imageTransforms ?? images.Select(_ => ImageProcessingTransforms.Default).ToArray();

        // Calculate resize rectangles for each image in batch using the same logic as DetectBatch
        var resizedRects = new RectangleF[images.Length];
        var imageSizes = new Size[images.Length];

        for (int i = 0; i < images.Length; i++)
        {
            var imageSize = ImageSizeHelpers.GetImageSizeAfterTransforms(images[i].Value.MediaType.Size, imageProcessingTransformsArray[i]);

            imageSizes[i] = imageSize;

            resizedRects[i] = MelraLin.Video.Filtering.DirectX.EffectSystem.ResizeHelpers.CalculateSize(
                images[i].Value.MediaType.Size,
                ModelDefinition.InputResolution,
                ModelDefinition.VideoResizeFilter.KeepAspect,
                ModelDefinition.VideoResizeFilter.Center);
        }

        // Apply the stored video resize filter from ModelDefinition to each image's transforms
        var transformsWithResize = new ImageProcessingTransforms[images.Length];
        for (int i = 0; i < images.Length; i++)
        {
            transformsWithResize[i] = imageProcessingTransformsArray[i] with
            {
                ResizeFilter = ModelDefinition.VideoResizeFilter,
                NormalizationFilter = ModelDefinition.VideoNormalizationFilter,
            };
        }

        // Metadata is queued after BeginPreprocess succeeds, so a failed begin leaves no stray
        // entry; entries are matched to EndPreprocess calls in FIFO order.
        pipelined.BeginPreprocess(images.Share(), transformsWithResize);

        // Store metadata for when we end preprocessing
        _pendingMetadataQueue.Enqueue(new PendingMetadata(imageSizes, resizedRects));
    }

    private sealed record PendingMetadata(Size[] ImageSizes, RectangleF[] ResizedRects);
    /// <summary>
    /// One entry per BeginPreprocessBatch call; each EndPreprocessAndDetectBatch removes exactly
    /// one, oldest first.
    /// </summary>
    private readonly Queue<PendingMetadata> _pendingMetadataQueue = new();

    /// <summary>
    /// Ends asynchronous preprocessing, runs inference, and post-processes results.
    /// actualBatchSize indicates how many of the batch slots contain real frames;
    /// results for the remaining slots are discarded here.
    /// </summary>
    public List<PersonDetectionResult>[] EndPreprocessAndDetectBatch(int actualBatchSize, double scoreCutoff)
    {
        if (Preprocessor is not IPreprocessorPipelined pipelined)
            throw new InvalidOperationException("Pipelining is not supported by this preprocessor");

        if (_pendingMetadataQueue.Count == 0)
            throw new InvalidOperationException("No pending preprocessing. Call BeginPreprocessBatch first.");

        // Dequeued before inference, so a failed run still uses up this batch's metadata and keeps
        // later batches aligned.
        var metadata = _pendingMetadataQueue.Dequeue();

        // No session rebuild and retry here: after a failure the batch is lost and the error is
        // rethrown, and the next call builds the new session.
        IInferenceSessionWrapper session;
        try
        {
            session = GetInferenceSession();
        }
        catch
        {
            // Release the pending tensor so the next batch pairs with its own metadata.
            pipelined.EndPreprocess().Dispose();
            throw;
        }

        // Dispose the preprocessed tensor after Run
        try
        {
            // EndPreprocess must be called even on failure paths later on; the tensor is released
            // as soon as Run returns or throws.
            using var tensorRef = pipelined.EndPreprocess();
            session.Run(_runOptions, session.InputNames, [tensorRef.Value], session.OutputNames, _output.Output, _onnxRuntimeModel);
        }
        catch (Exception error)
        {
            OnInferenceFailed(error);
            throw;
        }

        // Take only the metadata for real frames
        var imageSizes = metadata.ImageSizes.Take(actualBatchSize).ToArray();
        var resizedRects = metadata.ResizedRects.Take(actualBatchSize).ToArray();

        // Post-process results
        var results = _output.Postprocess(imageSizes, scoreCutoff, resizedRects);
        return results.Take(actualBatchSize).ToArray();
    }

    public abstract class PersonOutputBase : IDisposable
    {
        public abstract IReadOnlyList<OrtValue> Output { get; }

        public abstract void Dispose();

        public abstract List<PersonDetectionResult>[] Postprocess(Size[] originalSizes, double scoreCutoff, RectangleF[] resizedRect);
    }

    public sealed class PersonOutputF32 : PersonOutputBase
    {
        public PersonOutputF32(int batchSize, int numDetectionsPerBatch)
        {
            _numDetectionsPerBatch = numDetectionsPerBatch;
            // Shapes are fixed at construction: batch × detections × 4 box values and batch ×
            // detections × 1 label values, so the model must produce exactly this layout.
            Boxes = new OrtTensorArray<float>(new long[] { batchSize, numDetectionsPerBatch, 4 });
            Labels = new OrtTensorArray<float>(new long[] { batchSize, numDetectionsPerBatch, 1 /* person */});
            Output = [Boxes, Labels];
        }

        private readonly int _numDetectionsPerBatch;

        public OrtTensorArray<float> Boxes { get; }

        public OrtTensorArray<float> Labels { get; }

        public override IReadOnlyList<OrtValue> Output { get; }

        public override void Dispose()
        {
            Boxes.Dispose();
            Labels.Dispose();
        }

        public override List<PersonDetectionResult>[] Postprocess(Size[] originalSizes, double scoreCutoff, RectangleF[] resizedRect)
        {
            return PostprocessF32(Output, originalSizes, resizedRect,
                _numDetectionsPerBatch,
                scoreCutoff);
        }
    }

}
