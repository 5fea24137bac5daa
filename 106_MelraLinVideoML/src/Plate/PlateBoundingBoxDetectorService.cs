/*
 * Detects plate boxes with a YOLOv4-tiny ONNX model. Images are preprocessed into a float tensor
 * of size 416x416 and run through a cached inference session into preallocated box and confidence
 * tensors. Each batch entry is then filtered by score and thinned by non-maximum suppression.
 * Because the output tensors are shared, DetectBatch holds a lock on _output for the whole call,
 * so concurrent calls run one at a time. The session is created on demand and dropped after a
 * failed run or once it reports itself invalidated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using MelraLin.Video.Core;
using MelraLin.Video.Core.ML;
using MelraLin.Video.ML.Base;
using MelraLin.Video.ML.Helpers;
using MelraLin.Video.ML.Preprocessing;
using Microsoft.ML.OnnxRuntime;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.ML.Plate
{
    public sealed class PlateBoundingBoxDetectorService : IPlateBoundingBoxDetectorService
    {
        #region Member fields
        private bool _isDisposed;
        private readonly static ImageFormat _outputFormat = new ImageFormat(ImagePixelFormatEnum.Y800_bgr48le);
        private readonly static ImageProcessingTransforms _imageProcessingTransforms = ImageProcessingTransforms.Default with
        {
            ResizeFilter = new VideoResizeFilter(new MelraLin.Utils.Types.Size(YOLOV4TinyOutput.YOLOImageWidth, YOLOV4TinyOutput.YOLOImageHeight), false, false),
        };
        private readonly PlateBoundingBoxModelDefinition _modelDefinition;
        private readonly OnnxRuntimeModel _onnxRuntimeModel;
        private readonly int _batchSize;
        private readonly ExecutionProviderConfig _executionProvider;
        private readonly RunOptions _runOptions;
        private readonly YOLOV4TinyOutput _output;
        /// <summary>
        /// The preprocessor is built on first use, and its creation reads _output.InputShape, so it
        /// depends on _output being set in the constructor.
        /// </summary>
        private readonly Lazy<IPreprocessor> _preprocessorLazy;
        /// <summary>
        /// Holds one copy of the shared transforms for each batch slot, which is the per-image form
        /// the preprocessor call expects.
        /// </summary>
        private readonly ImageProcessingTransforms[] _batchImageProcessingTransforms;
        private InferenceSessionWrapper? _inferenceSession;
        #endregion

        private IPreprocessor Preprocessor => _preprocessorLazy.Value;

        public PlateBoundingBoxDetectorService(
            IPreprocessorFactory preprocessorFactory,
            OnnxRuntimeModel onnxRuntimeModel,
            ExecutionProviderConfig executionProvider,
            PlateBoundingBoxModelDefinition? modelDefinition = null,
            int batchSize = 1
            )
        {
            _modelDefinition = modelDefinition ?? PlateBoundingBoxModelDefinition.Yolo;
            _onnxRuntimeModel = onnxRuntimeModel;
            _batchSize = batchSize;
            _executionProvider = executionProvider;
            _runOptions = new RunOptions();
            _output = new YOLOV4TinyOutput(batchSize);
            _preprocessorLazy = new Lazy<IPreprocessor>(() =>
            {
                return preprocessorFactory.Create(VideoNormalizationFilter.Default, _outputFormat, new MelraLin.Utils.Types.Size(YOLOV4TinyOutput.YOLOImageWidth, YOLOV4TinyOutput.YOLOImageHeight), _output.InputShape, typeof(float));
            });

            _batchImageProcessingTransforms = Enumerable.Repeat(_imageProcessingTransforms, batchSize).ToArray();
        }

        public IReadOnlyList<YOLOV4Result> Detect(Ref<NativeImage> image, YOLODetectConfiguration detectConfiguration)
        {
            // Wraps the single image as a one-element batch and returns only the results for entry
            // 0.
            var arr = new RefArray<NativeImage>([image]);
            var imagesResult = DetectBatch(arr, detectConfiguration);

            return imagesResult[0];
        }

        public IReadOnlyList<IReadOnlyList<YOLOV4Result>> DetectBatch(RefArray<NativeImage> images, YOLODetectConfiguration detectConfiguration)
        {
            // The using disposes the caller's array when the call ends, while preprocessing
            // receives images.Share() instead of the array itself.
            using (images)
            lock (_output)
            {
                var sw = new Stopwatch();
                // The session is fetched before the stopwatch starts, so the time to create a
                // session is not part of the reported elapsed milliseconds, which cover only
                // preprocessing and the run.
                var inferenceSession = GetInferenceSession();

                sw.Start();

                try
                {
                    using (var ortValue = PreProcessInput(images.Share()))
                    {
                        // Run writes into the preallocated tensors in _output.Output, which is why
                        // the whole method runs under the _output lock.
                        inferenceSession.Run(_runOptions, inferenceSession.InputNames, [ortValue.Value], inferenceSession.OutputNames, _output.Output, _onnxRuntimeModel);
                    }
                }
                catch (Exception)
                {
                    // clear cache session because of error to try new one
                    _inferenceSession?.Dispose();
                    _inferenceSession = null;
                    // A bare throw rethrows the original exception with its stack intact after the
                    // cached session has been cleared.
                    throw;
                }

                sw.Stop();

                var output = _output;
                // The size of the first image is passed to every result in the batch, including
                // the results for the other batch entries.
                var orgImageSize = images[0].Value.MediaType.Size;

                return PostProcess(output, orgImageSize, detectConfiguration, sw.ElapsedMilliseconds);
            }
        }

        public Ref<Microsoft.ML.OnnxRuntime.OrtValue> PreProcessInput(RefArray<NativeImage> images)
        {
            var preprocessedInput = Preprocessor.PreprocessAndConvertToOrtValue(images, _batchImageProcessingTransforms);

            return preprocessedInput;
        }
        /// <summary>
        /// Takes a separate lock on this, so session creation and replacement are serialized even
        /// outside DetectBatch.
        /// </summary>
        private InferenceSessionWrapper GetInferenceSession()
        {
            lock (this)
            {
                var inferenceSession = _inferenceSession;
                if (inferenceSession is { IsInvalidated: true })
                {
                    _inferenceSession.Dispose();
                    _inferenceSession = null;
                }

                // A zero-copy preprocessor supplies its CUDA stream for the inference options; any
                // other preprocessor gives nint.Zero.
                var nativeCudaStream = (Preprocessor as IPreprocessorZeroCopy)?.CudaStream ?? nint.Zero;
                // The ??= creates a session only when none is cached, for example on the first
                // call or after an error or invalidation.
                return _inferenceSession ??= _onnxRuntimeModel.GetInferenceSession(new InferenceOptions(_modelDefinition, _executionProvider, BatchSize: _batchSize, CudaStream: nativeCudaStream));

            }
        }

        public string ModelName => "yolov4-tiny";

        public int BatchSize => 1; // 1 batch size!

        public string Version => "v1";

        /// <summary>
        /// The number of batch entries comes from the first dimension of the box tensor. For
        /// example, with 2 entries there are two calls, batchIndex 0 and 1, and one result list for
        /// each.
        /// </summary>
        public static IReadOnlyList<IReadOnlyList<YOLOV4Result>> PostProcess(YOLOV4TinyOutput output, MelraLin.Utils.Types.Size orgImageSize, YOLODetectConfiguration detectConfiguration, long elapsedMilliseconds)
        {
            var batchSize = output.OutputBoxes.Shape[0];

            var batches = new List<IReadOnlyList<YOLOV4Result>>();

            var boxes = output.OutputBoxes.Array;
            var confsOut = output.OutputConfs.Array;

            // conf score array length divided by batch size
            for (var b = 0; b < batchSize; b++)
            {
                var singleBatchResult = PostProcessSingle(boxes, confsOut, orgImageSize, detectConfiguration, elapsedMilliseconds, batchIndex: b, batchSize);
                batches.Add(singleBatchResult);
            }

            return batches;
        }

        /// <summary>
        /// Treats each batch entry as an equal slice of the flat confidence array. For batchIndex 1
        /// with 2535 candidates per entry, it scans global indices 2535 to 5069, and index i maps
        /// to boxes[4*i] through boxes[4*i+3].
        /// </summary>
        private static List<YOLOV4Result> PostProcessSingle(float[] boxes, float[] confsOut, MelraLin.Utils.Types.Size orgImageSize, YOLODetectConfiguration detectConfiguration,
            long elapsedMilliseconds, int batchIndex, long batchSize)
        {
            var batchUnit = (int)(confsOut.Length / batchSize); // 2535
            var fromIndex = batchIndex * batchUnit;
            var toIndex = fromIndex + batchUnit;
            var indicesConsidere = new List<int>(batchUnit);

            for (var i = fromIndex; i < toIndex; i++)
            {
                // The comparison is inclusive, so a confidence exactly equal to ScoreThreshold is
                // kept.
                if (confsOut[i] >= detectConfiguration.ScoreThreshold)
                {
                    indicesConsidere.Add(i);
                }
            }

            // Sorts the candidates by confidence from highest to lowest, so suppression always
            // keeps the stronger box. List.Sort is not stable, so the order of tied scores is not
            // defined.
            indicesConsidere.Sort((i1, i2) => confsOut[i2].CompareTo(confsOut[i1]));

            var boxesConsidere = new List<float[]>(indicesConsidere.Count);

            foreach (var i in indicesConsidere)
            {
                // Each candidate becomes five floats: the four box values followed by its
                // confidence.
                boxesConsidere.Add(new[] { boxes[i * 4], boxes[i * 4 + 1], boxes[i * 4 + 2], boxes[i * 4 + 3], confsOut[i] });
            }

            var detectedObjects = new List<YOLOV4Result>(boxesConsidere.Count);

            // Non-maximum suppression
            for (var i = 0; i < boxesConsidere.Count; i++)
            {
                var box1 = boxesConsidere[i];

                if (box1 != null)
                {
                    var conf = box1[4];
                    // The range 0..4 copies only the four box values, leaving out the confidence.
                    var yoloBboxes = box1[0..4];
                    detectedObjects.Add(new YOLOV4Result(yoloBboxes, conf, orgImageSize, elapsedMilliseconds));
                    boxesConsidere[i] = null; // toremove

                    for (var j = i + 1; j < boxesConsidere.Count; j++)
                    {
                        var box2 = boxesConsidere[j];

                        if (box2 != null && MelraLin.Utils.Math.MathUtils.BoxIoU(box1, box2) > detectConfiguration.IoUThreshold)
                        {
                            boxesConsidere[j] = null; // toremove
                        }
                    }
                }
            }

            return detectedObjects;
        }

        /// <summary>
        /// Dispose does nothing on later calls. The flag is set in finally, so if one release
        /// throws, the remaining releases are not retried by a second call.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _inferenceSession?.Dispose();

                // The preprocessor is checked first so that disposing the service never creates a
                // preprocessor just to release it.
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

        /// <summary>
        /// Owns the preallocated input shape and output tensors for one batch size and releases the
        /// tensors on Dispose.
        /// </summary>
        public sealed class YOLOV4TinyOutput : IDisposable
        {
            public OrtTensorArray<float> OutputBoxes { get; }

            public OrtTensorArray<float> OutputConfs { get; }

            public readonly long[] InputShape;
            public readonly IReadOnlyCollection<Microsoft.ML.OnnxRuntime.OrtValue> Output;

            public const int YOLOImageHeight = 416; // nn input im height
            public const int YOLOImageWidth = 416; // nn input im width
            public const int YOLOColorsChannel = 3;

            public YOLOV4TinyOutput(int batchSize)
            {
                // The input shape is in NCHW order: batch, 3 colour channels, 416 rows and 416
                // columns.
                InputShape = new long[] { batchSize, YOLOColorsChannel, YOLOImageHeight, YOLOImageWidth };
                OutputBoxes = new OrtTensorArray<float>(new long[] { batchSize, 2535, 1, 4 });
                OutputConfs = new OrtTensorArray<float>(new long[] { batchSize, 2535, 1 });
                // The output list holds the box tensor first and the confidence tensor second, and
                // it is given to Run together with the session's output names.
                Output = [OutputBoxes, OutputConfs];
            }

            public void Dispose()
            {
                OutputBoxes?.Dispose();
                OutputConfs?.Dispose();
            }
        }
    }
}
