using System.Drawing;
using System.Numerics;
using System.Runtime;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Pose;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Core;
using MelraLin.Video.Core.ML;
using MelraLin.Video.ML.Base;
using MelraLin.Video.ML.Extensions;
using MelraLin.Video.ML.Helpers;
using MelraLin.Video.ML.Preprocessing;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using Microsoft;
using Microsoft.ML.OnnxRuntime;
using SharpDX.Direct3D12;
using TelnoRen.Utilities.Ref;
using UnitsNet;
using UnitsNet.Units;
using ExecutionProviderEnum = MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.ExecutionProviderEnum;
using Size = MelraLin.Utils.Types.Size;

namespace MelraLin.Video.ML.Pose;

/// <summary>
/// Runs one pose model for a single person or a batch, retries once on an inference failure
/// (possibly on a fallback provider), and maps keypoints from model input space back to image
/// coordinates.
/// </summary>
public sealed class PoseDetectorService : IPoseDetectorService
{
    /// <summary>
    /// Each box is scaled by 1.25 before the aspect fix, so a 100x200 box becomes 125x250 around
    /// the same center.
    /// </summary>
    public static readonly Ratio PaddingRatio = new(1.25, RatioUnit.DecimalFraction);
    private IPreprocessor Preprocessor => _preprocessorLazy.Value;
    private readonly OnnxRuntimeModel _onnxRuntimeModel;
    private readonly int _batchSize;
    private readonly int _trtOptBatchSize;
    /// <summary>
    /// Not readonly: OnInferenceFailed may swap it for a fallback, and every later session build
    /// uses the new provider.
    /// </summary>
    private ExecutionProviderConfig _executionProvider;
    private readonly RunOptions _runOptions;
    private readonly PoseOutputBase _output;
    /// <summary>
    /// Lazy so the preprocessor, which may hold GPU resources, is only created on first use;
    /// Dispose checks IsValueCreated so it never builds one just to dispose it.
    /// </summary>
    private readonly Lazy<IPreprocessor> _preprocessorLazy;
    private bool _isDisposed;
    private IInferenceSessionWrapper? _inferenceSession;

    // Rebuild factory: in production, `null` routes to
    // `OnnxRuntimeModel.GetInferenceSession`; tests inject their own
    // session wrapper without spinning up a real ONNX session.
    private readonly Func<InferenceOptions, IInferenceSessionWrapper>? _sessionFactory;

    // Whether the access coordinator is engaged, passed to
    // InferenceOptions for the threading policy.
    private readonly bool _hasAccessCoordinator;

    // Passed to InferenceOptions to enable I/O binding for inference.
    private readonly bool _enableIOBinding;

    // Queue tracking the bounding boxes for pending preprocessing
    private readonly Queue<RectangleF[]> _pendingBboxesQueue = new();

    public PoseDetectorService(IPreprocessorFactory preprocessorFactory,
        OnnxRuntimeModel onnxRuntimeModel,
        ExecutionProviderConfig executionProvider,
        PoseDetectModelDefinition modelDefinition,
        bool hasAccessCoordinator = false,
        int batchSize = 1,
        bool enableIOBinding = false,
        int trtOptBatchSize = 1)
    {
        _onnxRuntimeModel = onnxRuntimeModel;
        ModelDefinition = modelDefinition;
        _batchSize = batchSize;
        _trtOptBatchSize = trtOptBatchSize;
        _hasAccessCoordinator = hasAccessCoordinator;
        _enableIOBinding = enableIOBinding;
        _executionProvider = executionProvider;
        _runOptions = new RunOptions();
        // Output buffers are sized once for batchSize, and every Run writes into them, so results
        // must be read by Postprocess before the next Run.
        _output = modelDefinition.CreateOutput(batchSize);
        var outputFormat = new ImageFormat(ModelDefinition.InputFormat, ColorRange.Full, ColorSpace.bt709);

        _preprocessorLazy = new Lazy<IPreprocessor>(() =>
        {
            var preprocessor = preprocessorFactory.Create(modelDefinition.VideoNormalizationFilter,
                outputFormat,
                modelDefinition.InputResolution,
                modelDefinition.InputShape(batchSize),
                modelDefinition.InputTensorType);

            return preprocessor;
        });
    }

    /// <summary>
    /// Test-only seam: injects a session factory in place of an ONNX runtime model.
    /// </summary>
    internal PoseDetectorService(
        IPreprocessorFactory preprocessorFactory,
        ExecutionProviderConfig executionProvider,
        PoseDetectModelDefinition modelDefinition,
        Func<InferenceOptions, IInferenceSessionWrapper> sessionFactory,
        int batchSize = 1)
        : this(preprocessorFactory, onnxRuntimeModel: null!, executionProvider, modelDefinition, batchSize: batchSize)
    {
        _sessionFactory = sessionFactory;
    }

    public PoseDetectModelDefinition ModelDefinition { get; }

    /// <summary>
    ///     Eagerly builds (or loads from cache) the inference session off the calling thread.
    ///     Safe to call multiple times; subsequent calls resolve to the cached session. If
    ///     the build fails nothing is cached, so a later <see cref="GetInferenceSession" />
    ///     retries rather than returning a faulty session.
    /// </summary>
    public Task InitializeAsync() => Task.Run(() =>
    {
        try
        {
            GetInferenceSession();
        }
        catch (Exception)
        {
            // Mirror the cached state: never publish a faulty session, so a
            // subsequent GetInferenceSession() retries the build.
            _inferenceSession?.Dispose();
            // ReSharper disable once RedundantNameQualifier
            this._inferenceSession = null;
            throw;
        }
    });

    public PoseDetectionResult Detect(Ref<NativeImage> image, ImageProcessingTransforms imageTransforms,
        RectangleF? personBoundingBox = null)
    {
        // Takes ownership of the caller's reference and releases it on return; the lambda shares
        // its own reference so a retry still has a live image.
        using var _ = image;
        // With no box, the whole frame is used; padding still grows it past the frame edges.
        personBoundingBox ??= new RectangleF(0, 0, image.Value.MediaType.Size.Width, image.Value.MediaType.Size.Height);
        // The padded box is computed once, outside the retry, so the warp and the keypoint mapping
        // both use the same rectangle.
        var bboxPadded = personBoundingBox.Value.PadRectangle((float)ModelDefinition.InputResolution.AspectRatio(), PaddingRatio);

        // An error inside the session's Run can leave the session bound to a
        // broken execution provider. Retry once via RunWithSessionRebuild:
        // OnInferenceFailed drops the cached session and may switch to a
        // fallback provider, and the retry rebuilds the session.
        InferenceRunner.RunWithSessionRebuild(
            GetInferenceSession,
            s =>
            {
                // Preprocessing is redone on each attempt because the tensor is disposed at the
                // end of the lambda.
                using var inputTensor = Preprocess(image.Share(), imageTransforms ?? ImageProcessingTransforms.Default, bboxPadded);
                s.Run(_runOptions, s.InputNames, [inputTensor.Value], s.OutputNames, _output.Output, _onnxRuntimeModel);
            },
            OnInferenceFailed,
            ModelDefinition.Name);

        // Postprocess reads the shared output buffers, so this must follow the Run with no other
        // inference in between.
        return _output.Postprocess([bboxPadded])[0];
    }

    public PoseDetectionResult[] DetectBatch(RefArray<NativeImage> images, ImageProcessingTransforms[]? imageTransforms,
        RectangleF[] personBoundingBoxes)
    {
        using var _ = images;
        var bboxesPadded = new RectangleF[personBoundingBoxes.Length];
        for (var i = 0; i < personBoundingBoxes.Length; i++)
        {
            bboxesPadded[i] = personBoundingBoxes[i].PadRectangle((float)ModelDefinition.InputResolution.AspectRatio(), PaddingRatio);
        }


        // Retry once after a failed inference; see Detect above.
        InferenceRunner.RunWithSessionRebuild(
            GetInferenceSession,
            s =>
            {
                // A fresh shared reference per attempt, since Preprocess disposes the one it
                // receives.
                var imagesClone = images.Share();
                // Without transforms, one default per image keeps the arrays the same length as
                // images.
                var transformsArr = imageTransforms ?? [.. images.Select(_ => ImageProcessingTransforms.Default)];

                using var inputTensor = Preprocess(imagesClone, transformsArr, bboxesPadded);
                s.Run(_runOptions, s.InputNames, [inputTensor.Value], s.OutputNames, _output.Output, _onnxRuntimeModel);
            },
            OnInferenceFailed,
            ModelDefinition.Name);

        return _output.Postprocess(bboxesPadded);
    }

    /// <summary>
    ///     Handles an inference-path exception: disposes the (possibly faulty)
    ///     cached session and drops it from cache so the next GetInferenceSession
    ///     rebuilds it. If a fallback provider is available, it replaces the
    ///     current one for the rest of the run. Call sites in Detect/DetectBatch
    ///     retry once after this returns.
    /// </summary>
    private void OnInferenceFailed(Exception error)
    {
        _inferenceSession?.Dispose();
        // ReSharper disable once RedundantNameQualifier
        this._inferenceSession = null;

        // Switch to the fallback provider when there is one. If there is
        // none (AfterFailure returns null), keep the current provider and
        // let the next attempt surface the underlying fault.
        if (ExecutionProviderFallback.AfterFailure(_executionProvider, error) is { } fallback)
        {
            global::MotionCatalyst.Logging.Log.Video.Warn(error, $"{ModelDefinition.Name}: inference on {_executionProvider.Provider} failed and cannot recover on that provider. Rebuilding the session on {fallback.Provider} for the rest of this run.");
            _executionProvider = fallback;
        }
    }

    private IInferenceSessionWrapper GetInferenceSession()
    {
        // The service locks on itself; the same lock guards Dispose, so a session is never
        // published after disposal.
        lock (this)
        {
            ObjectDisposedException.ThrowIf(_isDisposed, this);
            // An invalidated wrapper is dead but not yet disposed. Drop the
            // handle here and fall through to rebuild the session.
            if (_inferenceSession is { IsInvalidated: true })
            {
                _inferenceSession.Dispose();
                _inferenceSession = null;
            }
            // A valid cached session is returned without building anything.
            if (_inferenceSession != null) return _inferenceSession;
        }

        // When the preprocessor is zero-copy, pass its CUDA stream on to
        // the session options.
        nint cudaStream = (Preprocessor as IPreprocessorZeroCopy)?.CudaStream ?? nint.Zero;
        var options = new InferenceOptions(
            ModelDefinition,
            _executionProvider,
            _batchSize,
            _hasAccessCoordinator,
            EnableIOBinding: _enableIOBinding,
            CudaStream: cudaStream);
        // Keep the build outside the lock: session creation can take
        // seconds, and holding the lock across it would block other
        // threads on a model's first use. Two threads can still both reach
        // the publish block below; the re-check there drops the loser's
        // session rather than disposing it out from under its peer.
        var session = _sessionFactory?.Invoke(options) ?? _onnxRuntimeModel.GetInferenceSession(options);

        lock (this)
        {
            // Dispose may have run while the session was being built; the new session is released
            // here instead of leaking.
            if (_isDisposed)
            {
                session.Dispose();
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (_inferenceSession != null)
            {
                // Another thread won the race while we were building; dispose
                // the session we just created and serve theirs.
                session.Dispose();
                return _inferenceSession;
            }
            _inferenceSession = session;

            // Wire the DirectML command queue into the zero-copy preprocessor
            // only when the active provider is DirectML. With any other
            // provider, or when no queue is available, the preprocessor keeps
            // its default path.
            if (Preprocessor is IPreprocessorZeroCopy zc
                && zc.IsZeroCopyAvailable
                && _executionProvider.Provider == ExecutionProviderEnum.DirectML)
            {
                var dmlQueue = _onnxRuntimeModel.GetDirectMLCommandQueue(options);
                if (dmlQueue is not null)
                {
                    zc.SetDmlCommandQueue(dmlQueue);
                    global::MotionCatalyst.Logging.Log.Video.Debug(
                        "Wired DML command queue into zero-copy preprocessor");
                }
            }

            return _inferenceSession;
        }
    }

    /// <summary>
    /// Takes ownership of image; shares a new reference for the preprocessor and releases its own
    /// on return.
    /// </summary>
    private Ref<OrtValue> Preprocess(Ref<NativeImage> image, ImageProcessingTransforms imageTransforms, RectangleF bbox)
    {
        using var _ = image;

        // The caller's normalization and warp are always replaced by the model's own, so only the
        // other transforms pass through.
        var imagePreprocessTransforms = imageTransforms with
        {
            NormalizationFilter = ModelDefinition.VideoNormalizationFilter,
            WarpAffineTransformFilter = new VideoWarpAffineTransformFilter(bbox,
                ModelDefinition.VideoResizeFilter.Size,
                ModelDefinition.VideoResizeFilter.BackgroundColor)
        };

        return Preprocessor.PreprocessAndConvertToOrtValue(image.Share(), imagePreprocessTransforms);
    }

    /// <summary>
    /// imageTransforms must be non-null here despite the nullable signature; it is indexed with the
    /// null-forgiving operator.
    /// </summary>
    public Ref<OrtValue> Preprocess(RefArray<NativeImage> images, ImageProcessingTransforms[]? imageTransforms, RectangleF[] bbox)
    {
        using var _ = images;

        // Each image needs its own box; a length mismatch throws before any work.
        ArgumentOutOfRangeException.ThrowIfNotEqual(images.Length, bbox.Length, nameof(images.Length));

        var resultTransforms = new ImageProcessingTransforms[images.Length];
        for (var i = 0; i < images.Length; i++)
        {
            resultTransforms[i] = imageTransforms![i] with
            {
                NormalizationFilter = ModelDefinition.VideoNormalizationFilter,
                WarpAffineTransformFilter = new VideoWarpAffineTransformFilter(bbox[i],
                    ModelDefinition.VideoResizeFilter.Size,
                    ModelDefinition.VideoResizeFilter.BackgroundColor)
            };
        }

        return Preprocessor.PreprocessAndConvertToOrtValue(images.Share(), resultTransforms);
    }

    public void Dispose()
    {
        // The check outside the lock makes repeated calls cheap; the flag is set in finally so a
        // throwing dispose is not retried.
        if (_isDisposed)
            return;

        lock (this)
        {
            try
            {
                _inferenceSession?.Dispose();
                if (_preprocessorLazy.IsValueCreated)
                {
                    _preprocessorLazy.Value.Dispose();
                }
                _output.Dispose();
                _runOptions.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }

    /// <summary>
    /// Gets whether this service supports preprocessing pipelining.
    /// </summary>
    public bool IsPipeliningSupported
    {
        // Creates the preprocessor if it does not exist yet.
        get
        {
            var preprocessor = Preprocessor;
            return preprocessor is IPreprocessorPipelined pipelinedPreprocessor
                && pipelinedPreprocessor.IsPipeliningEnabled;
        }
    }

    /// <summary>
    /// Begins preprocessing a batch of images (non-blocking).
    /// </summary>
    /// <param name="images">Batch of native images to preprocess.</param>
    /// <param name="imageTransforms">Optional image processing transforms per sample.</param>
    /// <param name="personBoundingBoxes">Bounding boxes for each image.</param>
    public void BeginPreprocessBatch(RefArray<NativeImage> images, ImageProcessingTransforms[]? imageTransforms, RectangleF[] personBoundingBoxes)
    {
        // Checked before taking ownership of images, so on this throw the caller still owns them.
        if (Preprocessor is not IPreprocessorPipelined pipelinedPreprocessor)
        {
            throw new InvalidOperationException("Pipelining is not supported by this preprocessor");
        }

        using var _ = images;

        // Pad bounding boxes for all images
        var bboxesPadded = new RectangleF[personBoundingBoxes.Length];
        for (int i = 0; i < personBoundingBoxes.Length; i++)
        {
            bboxesPadded[i] = personBoundingBoxes[i].PadRectangle((float)ModelDefinition.InputResolution.AspectRatio(), PaddingRatio);
        }

        // Prepare transforms for all images
        var transformsArr = imageTransforms ?? [.. images.Select(_ => ImageProcessingTransforms.Default)];
        var resultTransforms = new ImageProcessingTransforms[images.Length];
        for (int i = 0; i < images.Length; i++)
        {
            resultTransforms[i] = transformsArr[i] with
            {
                NormalizationFilter = ModelDefinition.VideoNormalizationFilter,
                WarpAffineTransformFilter = new VideoWarpAffineTransformFilter(bboxesPadded[i],
                    ModelDefinition.VideoResizeFilter.Size,
                    ModelDefinition.VideoResizeFilter.BackgroundColor)
            };
        }

        // Begin preprocessing (non-blocking)
        pipelinedPreprocessor.BeginPreprocess(images.Share(), resultTransforms);

        // Track the bounding boxes for this preprocessing operation
        _pendingBboxesQueue.Enqueue(bboxesPadded);
    }

    /// <summary>
    /// Completes preprocessing and runs inference on a batch.
    /// Returns results for all images in the batch.
    /// </summary>
    /// <param name="actualBatchSize">Actual number of images in the batch (may be less than configured batch size).</param>
    public PoseDetectionResult[] EndPreprocessAndDetectBatch(int actualBatchSize)
    {
        if (Preprocessor is not IPreprocessorPipelined pipelinedPreprocessor)
        {
            throw new InvalidOperationException("Pipelining is not supported by this preprocessor");
        }

        // Throws without touching the preprocessor when no Begin is pending.
        if (_pendingBboxesQueue.Count == 0)
        {
            throw new InvalidOperationException("No pending preprocessing. Call BeginPreprocessBatch first.");
        }

        // Retrieve the bounding boxes for the pending preprocessing operation
        var bboxesPadded = _pendingBboxesQueue.Dequeue();

        // Complete preprocessing and run inference; on failure the session is
        // dropped so the next call rebuilds it.
        IInferenceSessionWrapper session;
        try
        {
            session = GetInferenceSession();
        }
        catch
        {
            // Release the pending tensor so the next batch pairs with its own boxes.
            pipelinedPreprocessor.EndPreprocess().Dispose();
            throw;
        }
        try
        {
            using var inputTensor = pipelinedPreprocessor.EndPreprocess();
            session.Run(_runOptions, session.InputNames, [inputTensor.Value], session.OutputNames, _output.Output, _onnxRuntimeModel);
        }
        catch (Exception inferenceError)
        {
            OnInferenceFailed(inferenceError);
            throw;
        }

        // Postprocess only the actual batch size (ignore padding)
        var actualBboxes = bboxesPadded.Take(actualBatchSize).ToArray();
        var resultsFull = _output.Postprocess(actualBboxes);
        // Postprocess returns one result per box in actualBboxes, up to the tensor batch, so the
        // Take below keeps at most actualBatchSize results.
        return resultsFull.Take(actualBatchSize).ToArray();
    }

    /// <summary>
    /// Holds the model's preallocated output tensors and turns them into keypoints in image
    /// coordinates.
    /// </summary>
    public abstract class PoseOutputBase : IDisposable
    {
        public Size ModelInputSize { get; }
        public float SimCcSplitRatio { get; }
        public abstract IReadOnlyList<OrtValue> Output { get; }

        public PoseOutputBase(Size modelInputSize, float simCcSplitRatio)
        {
            ModelInputSize = modelInputSize;
            SimCcSplitRatio = simCcSplitRatio;
        }

        public abstract void Dispose();
        public abstract PoseDetectionResult[] Postprocess(RectangleF[] bbox);
    }

    /// <summary>
    /// Pose output for float tensor type
    /// </summary>
    public sealed class PoseOutputF32 : PoseOutputBase
    {
        public OrtTensorArray<float> SimccX { get; }
        public OrtTensorArray<float> SimccY { get; }

        public PoseOutputF32(int batchSize, Size modelInputSize, float simCcSplitRatio) : base(modelInputSize, simCcSplitRatio)
        {
            // Fixed to 26 keypoints; the SimCC bin count per axis is input size times split ratio,
            // e.g. 192 wide at 2.0 gives 384 bins.
            var numPoints = 26;
            SimccX = new([batchSize, numPoints, (long)(modelInputSize.Width * simCcSplitRatio)]);
            SimccY = new([batchSize, numPoints, (long)(modelInputSize.Height * simCcSplitRatio)]);

            Output = [SimccX, SimccY];
        }

        public override IReadOnlyList<OrtValue> Output { get; }

        public override void Dispose()
        {
            SimccX.Dispose();
            SimccY.Dispose();
        }

        public override PoseDetectionResult[] Postprocess(RectangleF[] bboxes)
        {
            var batch = Math.Min((int)SimccX.Shape[0], bboxes.Length);
            var result = new PoseDetectionResult[batch];

            for (int i = 0; i < batch; i++)
            {
                // Access outputs with the index offset
                var x = new ReadOnlySpan<float>(SimccX.Array, (int)(i * SimccX.Shape[1] * SimccX.Shape[2]), (int)(SimccX.Shape[1] * SimccX.Shape[2]));
                var y = new ReadOnlySpan<float>(SimccY.Array, (int)(i * SimccY.Shape[1] * SimccY.Shape[2]), (int)(SimccY.Shape[1] * SimccY.Shape[2]));

                var keypoints = new Vector2[SimccX.Shape[1]];
                var scores = new float[SimccX.Shape[1]];

                PoseHelpers.GetSimccMaximum((int)SimccX.Shape[1], (int)SimccX.Shape[2], (int)SimccY.Shape[2], x, y, keypoints, scores, SimCcSplitRatio);

                // Map keypoints from model input space back into the bounding box
                for (int j = 0; j < keypoints.Length; j++)
                {
                    // Model-space x is scaled to the box and offset; e.g. x=96 of 192 in a box at
                    // Left 100, width 250 gives 225. Missing keypoints at -1 map to just left or
                    // above the box, not to -1.
                    keypoints[j] = new Vector2(
                        keypoints[j].X / ModelInputSize.Width * bboxes[i].Width + bboxes[i].Left,
                        keypoints[j].Y / ModelInputSize.Height * bboxes[i].Height + bboxes[i].Top
                    );
                }

                result[i] = new PoseDetectionResult(keypoints, scores);
            }

            return result;
        }
    }
}
