/*
 * Segments a plate inside a given bounding box with a two-stage ONNX encoder and decoder, then
 * derives four corner points from the resulting mask. Detect preprocesses the frame to 1024x1024
 * and runs the encoder into pre-allocated embedding tensors. It then writes the box and the frame
 * size into the decoder inputs, expands the embeddings to the decoder batch, and runs the decoder
 * into a mask tensor sized to the frame. PostProcess scans that mask for positive pixels, builds
 * an axis-aligned box and the mask points nearest each box corner, and GetCorner chooses, per
 * corner, the mask point, the box corner or a rotated estimate. Every call shares one InputOutput
 * tensor set held under a lock, and sessions are fetched lazily under a lock on the instance and
 * dropped after a failed run or once invalidated.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Drawing;
using System.Buffers;
using MelraLin.Utils.Math;
using Microsoft.ML.OnnxRuntime;
using TelnoRen.Utilities.Ref;
using MelraLin.Video.Core;
using MelraLin.Video.Core.ML;
using MelraLin.Video.ML.Base;
using MelraLin.Video.ML.Helpers;
using MelraLin.Video.ML.Utils;
using MelraLin.Utils.Types;
using Point = System.Drawing.Point;
using PointF = System.Drawing.PointF;
using RectangleF = System.Drawing.RectangleF;
using Size = MelraLin.Utils.Types.Size;

namespace MelraLin.Video.ML.Plate;

/// <summary>
/// Holds one cached encoder session, one cached decoder session and a single tensor set reused by
/// every call. Detect and DetectWithMask both take the InputOutput lock, so concurrent calls on one
/// instance run one after another.
/// </summary>
public sealed class PlateMaskDetectorService : IPlateMaskDetectorService, IDisposable
{
    /// <summary>
    /// Both model definitions fall back to the SAM definitions when the constructor receives null.
    /// </summary>
    private readonly PlateMaskEncoderModelDefinition _encoderModelDefinition;
    private readonly PlateMaskDecoderModelDefinition _decoderModelDefinition;
    private readonly OnnxRuntimeModel _onnxRuntimeModel;
    private readonly ExecutionProviderConfig _epConfig;
    /// <summary>
    /// Built for 1024 and used twice per call: to compute the resized frame shape and to map box
    /// coordinates into that space.
    /// </summary>
    private readonly ResizeLongestSide _resizeLongestSide;
    private readonly InputOutput _inputOutput;
    /// <summary>
    /// Set by Dispose so that a second Dispose call returns at once.
    /// </summary>
    private bool _isDisposed;

    /// <summary>
    /// Input resolution of the encoder model
    /// </summary>
    private const int InputResolution = 1024;
    /// <summary>
    /// Number of color channels in the encoder input, matching the RGB24 output format below.
    /// </summary>
    private const int SAMColorsChannel = 3;
    /// <summary>
    /// Encoder input shape as batch, channels, height, width, which is 1x3x1024x1024; handed to the
    /// preprocessor factory.
    /// </summary>
    private static readonly long[] InputShape = [1, SAMColorsChannel, InputResolution, InputResolution];
    /// <summary>
    /// A runOptions can be shared between multiple threads
    /// </summary>
    /// <remarks>
    /// https://github.com/microsoft/onnxruntime/issues/2586#issuecomment-563243048
    /// </remarks>
    private readonly RunOptions _runOptions;
    /// <summary>
    /// Deferred so that the factory runs on first use in PreProcessInput, not in the constructor;
    /// Dispose checks IsValueCreated before disposing it.
    /// </summary>
    private readonly Lazy<IPreprocessor> _preprocessorLazy;

    private IPreprocessor Preprocessor => _preprocessorLazy.Value;

    /// <summary>
    /// Null until the first call, and set back to null after a failed decoder run or when found
    /// invalidated. It is read through GetDecoderInferenceSession.
    /// </summary>
    private InferenceSessionWrapper? _inferenceSessionDecoder;
    /// <summary>
    /// Same lifecycle as the decoder session field, managed by GetEncoderInferenceSession and the
    /// encoder failure handler.
    /// </summary>
    private InferenceSessionWrapper? _inferenceSessionEncoder;

    /// <summary>
    /// The with-expression copies the default transforms and replaces only the resize to 1024x1024
    /// and the normalization, which is set to ImageNet.
    /// </summary>
    private readonly ImageProcessingTransforms _imageProcessingTransforms = ImageProcessingTransforms.Default with 
    { 
        ResizeFilter = new VideoResizeFilter(new Size(InputResolution, InputResolution), false, true, ResizeAlgorithmEnum.LinearDownAndUp),
        NormalizationFilter = VideoNormalizationFilter.ImageNet
    };

    /// <summary>
    /// Pixel format the preprocessor produces; three bytes per pixel, which matches
    /// SAMColorsChannel.
    /// </summary>
    private readonly ImageFormat _outputFormat = new ImageFormat(ImagePixelFormatEnum.RGB24);

    /// <summary>
    ///     Initializes an instance of <see cref="PlateMaskDetectorService" />
    /// </summary>
    /// <param name="preprocessorFactory">Factory to create pre-processor needed for the onnx runtime detector</param>
    public PlateMaskDetectorService(
        IPreprocessorFactory preprocessorFactory,
        OnnxRuntimeModel onnxRuntimeModel,
        ExecutionProviderConfig epConfig,
        PlateMaskDecoderModelDefinition? decoderModelDefinition = null, 
        PlateMaskEncoderModelDefinition? encoderModelDefinition = null)
    {
        // A null argument selects the SAM definition; any other value is used as given.
        _encoderModelDefinition = encoderModelDefinition ?? PlateMaskEncoderModelDefinition.SAM;
        _decoderModelDefinition = decoderModelDefinition ?? PlateMaskDecoderModelDefinition.SAM;
        _onnxRuntimeModel = onnxRuntimeModel;
        
        _epConfig = epConfig;
        
        // Target length 1024, the same value as the encoder input resolution.
        _resizeLongestSide = new ResizeLongestSide(InputResolution);
        _inputOutput = new InputOutput();
        _runOptions = new RunOptions();
        // The lambda captures the transforms and format fields, so the preprocessor is built with
        // the same normalization that PreProcessInput later passes as transforms.
        _preprocessorLazy = new(() => preprocessorFactory.Create(
            _imageProcessingTransforms.NormalizationFilter, 
            _outputFormat,
            new(InputResolution, InputResolution),
            InputShape, typeof(float)));
    }

    /// <summary>
    ///     Gets the <see cref="InferenceSession" /> for the encoder model 
    /// </summary>
    /// <returns><see cref="InferenceSession" /> for the encoder model</returns>
    private InferenceSessionWrapper GetEncoderInferenceSession()
    {
        // The lock makes the invalidation check and the lazy creation one step, so two threads
        // cannot each create an encoder session.
        lock (this)
        {
            // A session reporting IsInvalidated is disposed and nulled here, so the ??= below
            // fetches a fresh one from the runtime model.
            DropIfInvalidated(ref _inferenceSessionEncoder);
            // Reuses the cached session when present; otherwise asks the runtime model for one
            // built from the encoder definition and execution provider config.
            return _inferenceSessionEncoder ??= _onnxRuntimeModel.GetInferenceSession(
                new(_encoderModelDefinition, _epConfig));
        }
    }

    /// <summary>
    ///     Gets the <see cref="InferenceSession" /> for the decoder model
    /// </summary>
    /// <returns><see cref="InferenceSession" /> for the decoder model</returns>
    private InferenceSessionWrapper GetDecoderInferenceSession()
    {
        // Same locking as the encoder getter, applied to the decoder session field.
        lock (this)
        {
            // Drops an invalidated decoder session before the cached value is reused.
            DropIfInvalidated(ref _inferenceSessionDecoder);
            return _inferenceSessionDecoder ??= _onnxRuntimeModel.GetInferenceSession(
                new(_decoderModelDefinition, _epConfig));
        }
    }

    /// <summary>
    /// The property pattern matches only a non-null session whose IsInvalidated is true. A null
    /// session or a valid one is left untouched.
    /// </summary>
    private static void DropIfInvalidated(ref InferenceSessionWrapper? session)
    {
        // The pattern only matches a non-null session, so the Dispose below cannot run on null.
        if (session is { IsInvalidated: true })
        {
            session.Dispose();
            session = null;
        }
    }

    /// <inheritdoc />
    public SAMResult Detect(
        Ref<NativeImage> image, 
        RectangleF boundingBox, 
        SAMDetectConfiguration detectConfiguration)
    {
        // The method owns the passed Ref and disposes it on return. Every other use goes through
        // image.Value or image.Share().
        using var @lock = image;
        // Calls share the tensors in _inputOutput, so only one call runs at a time.
        using var detectScope = MelraLin.Utils.Lock.Take(_inputOutput);
        
        // Encoder time covers the shape computation, preprocessing and encoder run. Decoder time
        // covers input updates, output resizing, embedding expansion, fetching the decoder session
        // and the decoder run. Fetching the encoder session is not timed.
        var encoderDurationStopWatch = new Stopwatch();
        var decoderDurationStopWatch = new Stopwatch();
        // Fetched before the stopwatch starts, so creating the session on the first call is not
        // counted in EncoderElapsedMilliseconds.
        var encoderSession = GetEncoderInferenceSession();

        encoderDurationStopWatch.Start();
        // Computed from MediaType.Size with target 1024. It is passed to UpdateDecoderInputs as
        // the resized image size used to scale the box.
        var resizeComputedShape = _resizeLongestSide.GetPreprocessShape(
            image.Value.MediaType.Size.Width,
            image.Value.MediaType.Size.Height,
            InputResolution);

        try
        {
            // Passes image.Share() rather than image itself, since this method disposes image on
            // exit. The preprocessed OrtValue is disposed when the try block ends.
            using var preprocessImage = PreProcessInput(image.Share());
            // The encoder writes its two outputs directly into the pre-allocated
            // EncoderOutputTensors, in the order of the session's OutputNames.
            encoderSession.Run(
                _runOptions, 
                encoderSession.InputNames, 
                [preprocessImage.Value],
                encoderSession.OutputNames,
                _inputOutput.EncoderOutputTensors,
                _onnxRuntimeModel);
        }
        catch (Exception)
        {
            // Any failure in preprocessing or the encoder run discards the cached encoder session,
            // so the next call obtains a new one. The bare throw rethrows with the original stack.
            _inferenceSessionEncoder?.Dispose();
            _inferenceSessionEncoder = null;   
            throw;
        }
        encoderDurationStopWatch.Stop();
         
        decoderDurationStopWatch.Start();
        // These three steps fill or resize the tensors the decoder reads and writes, so they must
        // come before the decoder run.
        UpdateDecoderInputs(boundingBox, resizeComputedShape, image.Value.MediaType.Size);
        // May replace DecoderOutputMaskTensor, so the mask must be read from _inputOutput after
        // the run, never cached from an earlier call.
        _inputOutput.EnsureCorrectOutputSize(image.Value.MediaType.Size);
        // Copies the single-frame intermediate embeddings into the batch-sized decoder input
        // before the run.
        _inputOutput.CopyExpandEmbeddings();
        var decoderInferenceSession = GetDecoderInferenceSession();

        try
        {
            // Requests only the first decoder output, written into DecoderOutputTensors, whose
            // single entry is the mask tensor sized to the original frame.
            decoderInferenceSession.Run(
                _runOptions,
                decoderInferenceSession.InputNames,
                _inputOutput.DecoderInputTensors,
                [decoderInferenceSession.OutputNames[0]],
                _inputOutput.DecoderOutputTensors,
                _onnxRuntimeModel);
        }
        catch (Exception)
        {
            // Same recovery as the encoder: the decoder session is dropped and the exception
            // propagates.
            _inferenceSessionDecoder?.Dispose();
            _inferenceSessionDecoder = null;
            throw;
        }
        decoderDurationStopWatch.Stop();
        
        // The mask is laid out as 1x1xHeightxWidth, which CalculateCorners reads row by row as a
        // Width by Height grid.
        return PostProcess(
            (float[])_inputOutput.DecoderOutputMaskTensor,
            image.Value.MediaType.Size,
            detectConfiguration, 
            encoderDurationStopWatch.ElapsedMilliseconds,
            decoderDurationStopWatch.ElapsedMilliseconds);
    }

    /// <inheritdoc />
    public SAMResultWithMask DetectWithMask(
        Ref<NativeImage> image, 
        RectangleF boundingBox, 
        SAMDetectConfiguration detectConfiguration)
    {
        // Same sequence as Detect; the only difference is that the result also carries the raw
        // mask array.
        using var @lock = image;
        // Takes the same InputOutput lock as Detect, so the two methods never interleave on one
        // instance.
        using var detectScope = MelraLin.Utils.Lock.Take(_inputOutput);
        
        var encoderDurationStopWatch = new Stopwatch();
        var decoderDurationStopWatch = new Stopwatch();
        var encoderSession = GetEncoderInferenceSession();

        encoderDurationStopWatch.Start();
        // Reads the frame size through image.Value.Size.Size. The decoder inputs and the output
        // mask below use image.Value.MediaType.Size.
        var resizeComputedShape = _resizeLongestSide.GetPreprocessShape(
            image.Value.Size.Size.Width,
            image.Value.Size.Size.Height,
            InputResolution);

        try
        {
            using var preprocessImage = PreProcessInput(image.Share());
            encoderSession.Run(
                _runOptions, 
                encoderSession.InputNames, 
                [preprocessImage.Value],
                encoderSession.OutputNames,
                _inputOutput.EncoderOutputTensors,
                _onnxRuntimeModel);
        }
        catch (Exception)
        {
            _inferenceSessionEncoder?.Dispose();
            _inferenceSessionEncoder = null;
            throw;
        }
        encoderDurationStopWatch.Stop();

        decoderDurationStopWatch.Start();
        UpdateDecoderInputs(boundingBox, resizeComputedShape, image.Value.MediaType.Size);
        _inputOutput.EnsureCorrectOutputSize(image.Value.MediaType.Size);
        _inputOutput.CopyExpandEmbeddings();
        var decoderInferenceSession = GetDecoderInferenceSession();

        try
        {
            decoderInferenceSession.Run(
                _runOptions,
                decoderInferenceSession.InputNames,
                _inputOutput.DecoderInputTensors,
                [decoderInferenceSession.OutputNames[0]],
                _inputOutput.DecoderOutputTensors,
                _onnxRuntimeModel);
        }
        catch (Exception)
        {
            _inferenceSessionDecoder?.Dispose();
            _inferenceSessionDecoder = null;
            throw;
        }
        decoderDurationStopWatch.Stop();

        // Returns the corner result together with the mask array passed to PostProcess.
        return PostProcessWithMask(
            (float[])_inputOutput.DecoderOutputMaskTensor,
            image.Value.MediaType.Size,
            detectConfiguration,
            encoderDurationStopWatch.ElapsedMilliseconds,
            decoderDurationStopWatch.ElapsedMilliseconds);
    }
    
    /// <inheritdoc />
    public Ref<OrtValue> PreProcessInput(Ref<NativeImage> image)
    {
        // The first call here creates the preprocessor through the lazy factory. The transforms
        // apply the 1024x1024 resize and ImageNet normalization.
        return Preprocessor
            .PreprocessAndConvertToOrtValue(
                    image,
                    _imageProcessingTransforms);
    }

    /// <inheritdoc />
    public string ModelName => "sam_hq";

    /// <inheritdoc />
    public string Backbone => "vit_tiny";
    
    /// <inheritdoc />
    public int BatchSize => 1;
    
    /// <inheritdoc />
    public string EncoderVersion => "v1";

    /// <inheritdoc />
    public string DecoderVersion => "v1";
    
    /// <summary>
    /// Fills the decoder prompt: the box as two points in PointCoordsTensor, laid out as x1, y1,
    /// x2, y2 in a 1x2x2 tensor. The matching labels 2 and 3 are set once in the InputOutput
    /// constructor.
    /// </summary>
    private void UpdateDecoderInputs(RectangleF boundingBox, Size resizedImageSize, Size originalImageSize)
    {
        // MapBoundingBox first scales the box from the original size to resizedImageSize per axis.
        // ApplyCoords then transforms the resulting points again, with resizedImageSize as the
        // size argument.
        var boundingRectangleResized = _resizeLongestSide.ApplyCoords(
            MapBoundingBox(boundingBox, originalImageSize, resizedImageSize), resizedImageSize);
        
        _inputOutput.PointCoordsTensor[0] = boundingRectangleResized[0].X;
        _inputOutput.PointCoordsTensor[1] = boundingRectangleResized[0].Y;
        _inputOutput.PointCoordsTensor[2] = boundingRectangleResized[1].X;
        _inputOutput.PointCoordsTensor[3] = boundingRectangleResized[1].Y;

        // Stores height before width in the two-element original-size tensor.
        _inputOutput.OrgImSizeTensor[0] = originalImageSize.Height;
        _inputOutput.OrgImSizeTensor[1] = originalImageSize.Width;
    }

    /// <summary>
    /// The center is computed and then offset by half the width and height, so the two corners
    /// equal (X, Y) and (X + Width, Y + Height), scaled by resized size over original size on each
    /// axis. Example: box (100, 50, 200, 40), original 2000x1000, resized 1024x512 gives (51.2,
    /// 25.6) and (153.6, 46.08).
    /// </summary>
    private static MelraLin.Utils.Types.PointF[] MapBoundingBox(RectangleF bb, Size originalImageSize, Size resizedImageSize)
    {
        var center = new System.Drawing.PointF(bb.X + bb.Width / 2, bb.Y + bb.Height / 2);
        return
        [
            new MelraLin.Utils.Types.PointF
            {
                // Multiplies before dividing, and the float operand makes the whole expression
                // float, so the integer sizes do not truncate the result.
                X = (center.X - bb.Width / 2) * resizedImageSize.Width / originalImageSize.Width,
                Y = (center.Y - bb.Height / 2) * resizedImageSize.Height / originalImageSize.Height
            },
            new MelraLin.Utils.Types.PointF
            {
                X = (center.X + bb.Width / 2) * resizedImageSize.Width / originalImageSize.Width,
                Y = (center.Y + bb.Height / 2) * resizedImageSize.Height / originalImageSize.Height
            }
        ];
    }

    /// <summary>
    ///     Calculates the  points for corners of license plate 
    /// </summary>
    /// <param name="mask">Mask</param>
    /// <param name="orgImageSize">Original image Size</param>
    /// <param name="detectConfiguration">Configuration</param>
    /// <returns><see cref="PlateCornerResults" /> containing points</returns>
    private PlateCornerResults CalculateCorners(
        float[] mask,
        Size orgImageSize,
        SAMDetectConfiguration detectConfiguration)
    {
        // Treats the mask as Height rows of Width floats, row-major. EnsureCorrectOutputSize sizes
        // the mask to exactly Width times Height.
        var width = orgImageSize.Width;
        var height = orgImageSize.Height;

        // Find all points with mask value > 0
        int count = 0;
        // The first pass only counts positive values, so the rented arrays can be sized before
        // coordinates are collected.
        foreach (var maskValue in mask)
        {
            if (maskValue > 0)
            {
                count++;
            }
        }

        // A mask with no positive value returns zeroed results. PostProcess detects this through
        // the all-zero candidate corners.
        if (count == 0)
        {
            return new(new(), new(), 0, 0, 0, 0, 0);
        }

        // Rent arrays from pool
        var xCoordinates = ArrayPool<int>.Shared.Rent(count);
        var yCoordinates = ArrayPool<int>.Shared.Rent(count);
        var pointPool = ArrayPool<System.Drawing.Point>.Shared.Rent(count);

        try
        {
            // Extract coordinates
            int minX = int.MaxValue, minY = int.MaxValue, maxX = int.MinValue, maxY = int.MinValue;
            int actualCount = 0;
            int maskIndex = 0;

            // The second pass walks the mask in the same row-major order. Each positive pixel
            // records its x and y and widens the min/max extent.
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (mask[maskIndex] > 0)
                    {
                        xCoordinates[actualCount] = x;
                        yCoordinates[actualCount] = y;
                        pointPool[actualCount] = new(x, y);
                        
                        if (x < minX) minX = x;
                        if (x > maxX) maxX = x;
                        if (y < minY) minY = y;
                        if (y > maxY) maxY = y;

                        actualCount++;
                    }
                    maskIndex++;
                }
            }

            // Set to bounding box corners
            var boundingBoxCorners = new BoxCorners
            {
                BottomLeft = new(minX, minY),
                TopLeft = new(minX, maxY),
                BottomRight = new(maxX, minY),
                TopRight = new(maxX, maxY)
            };

            // Find distance points to the bounding box corners
            var cornerBottomLeft = new System.Drawing.Point();
            var cornerTopLeft = new System.Drawing.Point();
            var cornerBottomRight = new System.Drawing.Point();
            var cornerTopRight = new System.Drawing.Point();

            // Starting at double.MaxValue lets the first positive pixel win each corner. The
            // strict less-than keeps the earliest pixel in scan order when distances tie.
            double bestDistanceSq1 = double.MaxValue;
            double bestDistanceSq2 = double.MaxValue;
            double bestDistanceSq3 = double.MaxValue;
            double bestDistanceSq4 = double.MaxValue;

            // Cache bounding box corner values
            int bbBottomLeftX = boundingBoxCorners.BottomLeft.X;
            int bbBottomLeftY = boundingBoxCorners.BottomLeft.Y;
            int bbTopLeftX = boundingBoxCorners.TopLeft.X;
            int bbTopLeftY = boundingBoxCorners.TopLeft.Y;
            int bbBottomRightX = boundingBoxCorners.BottomRight.X;
            int bbBottomRightY = boundingBoxCorners.BottomRight.Y;
            int bbTopRightX = boundingBoxCorners.TopRight.X;
            int bbTopRightY = boundingBoxCorners.TopRight.Y;

            // For each of the four box corners, this loop finds the positive pixel closest in
            // Euclidean distance. One pixel may be nearest to several corners.
            for (int i = 0; i < actualCount; i++)
            {
                int x = xCoordinates[i];
                int y = yCoordinates[i];

                // Squared distance is enough for relative comparisons and avoids sqrt
                double distanceSq1 = (x - bbBottomLeftX) * (x - bbBottomLeftX) + 
                                    (y - bbBottomLeftY) * (y - bbBottomLeftY);
                double distanceSq2 = (x - bbTopLeftX) * (x - bbTopLeftX) + 
                                    (y - bbTopLeftY) * (y - bbTopLeftY);
                double distanceSq3 = (x - bbBottomRightX) * (x - bbBottomRightX) + 
                                    (y - bbBottomRightY) * (y - bbBottomRightY);
                double distanceSq4 = (x - bbTopRightX) * (x - bbTopRightX) + 
                                    (y - bbTopRightY) * (y - bbTopRightY);

                if (distanceSq1 < bestDistanceSq1)
                {
                    bestDistanceSq1 = distanceSq1;
                    cornerBottomLeft = new(x, y);
                }

                if (distanceSq2 < bestDistanceSq2)
                {
                    bestDistanceSq2 = distanceSq2;
                    cornerTopLeft = new(x, y);
                }

                if (distanceSq3 < bestDistanceSq3)
                {
                    bestDistanceSq3 = distanceSq3;
                    cornerBottomRight = new(x, y);
                }

                if (distanceSq4 < bestDistanceSq4)
                {
                    bestDistanceSq4 = distanceSq4;
                    cornerTopRight = new(x, y);
                }
            }

            // These candidate corners always lie on the mask, whereas the box corners may lie
            // outside it. GetCorner compares the two.
            var candidateCorners = new BoxCorners
            {
                BottomLeft = cornerBottomLeft,
                TopLeft = cornerTopLeft,
                BottomRight = cornerBottomRight,
                TopRight = cornerTopRight
            };

            // Calculate the fraction length
            var boundingBoxLength = Math.Sqrt((maxX - minX) * (maxX - minX) + (maxY - minY) * (maxY - minY));
            var fractionLength = boundingBoxLength / detectConfiguration.MaxDiagonalFraction;

            return new(boundingBoxCorners, candidateCorners, fractionLength, minX, minY, maxX, maxY);
        }
        finally
        {
            // The finally block returns all three rented arrays even if the extraction throws.
            ArrayPool<int>.Shared.Return(xCoordinates);
            ArrayPool<int>.Shared.Return(yCoordinates);
            ArrayPool<System.Drawing.Point>.Shared.Return(pointPool);
        }
    }

    /// <summary>
    /// Runs the same post-processing as Detect and pairs the corners with the mask they were
    /// computed from.
    /// </summary>
    private SAMResultWithMask PostProcessWithMask(
        float[] outputMask,
        Size orgImageSize,
        SAMDetectConfiguration detectConfiguration, 
        long encoderElapsedMilliseconds,
        long decoderElapsedMilliseconds)
    {
        var result = PostProcess(
            outputMask,
            orgImageSize,
            detectConfiguration, 
            encoderElapsedMilliseconds,
            decoderElapsedMilliseconds);
        
        // Bundles the mask array with the corner result.
        return new(outputMask, result);
    }
    
    /// <summary>
    /// Processes the output and returns the result.
    /// </summary>
    /// <param name="outputMask">The output mask array.</param>
    /// <param name="orgImageSize">Size of the original image.</param>
    /// <param name="detectConfiguration">The detect configuration.</param>
    /// <returns>Model result</returns>
    public SAMResult PostProcess(
        float[] outputMask,
        Size orgImageSize, 
        SAMDetectConfiguration detectConfiguration, 
        long encoderElapsedMilliseconds, 
        long decoderElapsedMilliseconds)
    {
        // Times only the corner computation; the early-return path below does not stop it.
        var cornerDurationStopWatch = Stopwatch.StartNew();
        
        //Calculate corner point
        var cornerResults = CalculateCorners(outputMask, orgImageSize, detectConfiguration);
        // All four candidates sit at (0, 0) for an empty mask, and also when the only positive
        // pixel is at the origin. Both cases return a default result without corners.
        if (cornerResults.CandidateCorners is
        {
            BottomLeft: 
            {
                X: 0, 
                Y: 0
            }, 
            TopLeft: 
            {
                X: 0, 
                Y: 0
            }, 
            BottomRight: 
            {
                X: 0, 
                Y: 0
            }, 
            TopRight: 
            {
                X: 0, 
                Y: 0
            }
        })
        {
            return new();
        }

        // Corner order in the result is BottomLeft, TopLeft, BottomRight, TopRight, following the
        // naming used in CalculateCorners.
        var outputCorners = new[]
        {
            GetCorner(cornerResults, Corner.BottomLeft), GetCorner(cornerResults, Corner.TopLeft),
            GetCorner(cornerResults, Corner.BottomRight), GetCorner(cornerResults, Corner.TopRight)
        };

        cornerDurationStopWatch.Stop();
        return new()
        {
            Corners = outputCorners,
            EncoderElapsedMilliseconds = encoderElapsedMilliseconds,
            DecoderElapsedMilliseconds = decoderElapsedMilliseconds,
            CornerDetectionElapsedMilliseconds = cornerDurationStopWatch.ElapsedMilliseconds
        };
    }

    /// <summary>
    /// Selects one of the four corners for GetCorner and its helper lookups.
    /// </summary>
    internal enum Corner
    {
        BottomLeft,
        TopLeft,
        BottomRight,
        TopRight
    }

    /// <summary>
    /// Returns the corner coordinate.
    /// </summary>
    /// <param name="cornerResults">The corner results.</param>
    /// <param name="corner">The corner.</param>
    /// <returns>The corner coordinates</returns>
    /// <exception cref="ArgumentOutOfRangeException"></exception>
    internal static PointF GetCorner(PlateCornerResults cornerResults, Corner corner)
    {
        // The first value is the box corner and the second the candidate for the requested corner.
        // B and C are the two candidates adjacent to it, for example TopLeft and BottomRight when
        // BottomLeft is requested. Three outcomes follow: the candidate, the box corner, or an
        // estimate built from C.
        var (boundingBoxCorner, candidateCorner, candidateCornerB, candidateCornerC) = 
            GetCornerData(cornerResults, corner);
        // Check distance to the bounding box corner
        if ((Math.Abs(boundingBoxCorner.X - candidateCorner.X) + Math.Abs(boundingBoxCorner.Y - candidateCorner.Y)) < cornerResults.FractionLength)
        {
            // The candidate is kept when its Manhattan distance to the box corner is below
            // FractionLength. Example: box corner (10, 20) and candidate (14, 23) give 4 + 3 = 7,
            // below 31.6, so (14, 23) is returned.
            return new PointF(candidateCorner.X, candidateCorner.Y);
        }

        // Check if the other candidate corners are within the expected distance
        if (!CheckFractionalLength(cornerResults, corner))
        {
            // The box corner is used as a fallback when any of the other three candidates is not
            // close to its own box corner.
            return new PointF(boundingBoxCorner.X, boundingBoxCorner.Y);
        }

        // Calculate vector between candidate corners B and C
        var (x, y) = GetDelta(candidateCornerB, candidateCornerC);
        var angle = Math.Atan2(y, x);

        float cos = (float) Math.Cos(angle);
        float sin = (float) Math.Sin(angle);
         
        // Calculate expected vector
        float expectedX, expectedY;
        // BottomLeft and TopRight both use the candidate right edge (TopRight minus BottomRight,
        // with x negated). TopLeft and BottomRight use the left edge in the same way.
        if (corner is Corner.BottomLeft or Corner.TopRight)
        {
            expectedX = -(cornerResults.CandidateCorners.TopRight.X - cornerResults.CandidateCorners.BottomRight.X);
            expectedY = cornerResults.CandidateCorners.TopRight.Y - cornerResults.CandidateCorners.BottomRight.Y;
        }
        else if (corner is Corner.TopLeft or Corner.BottomRight)
        {
            expectedX = -(cornerResults.CandidateCorners.TopLeft.X - cornerResults.CandidateCorners.BottomLeft.X);
            expectedY = cornerResults.CandidateCorners.TopLeft.Y - cornerResults.CandidateCorners.BottomLeft.Y;
        }
        else
        {
            // Only reached for a Corner value outside the four defined members.
            throw new ArgumentOutOfRangeException(nameof(corner), corner, null);
        }

        // Rotate the expected vector onto the candidate edge
        float projX = cos * expectedX - sin * expectedY;
        float projY = sin * expectedX + cos * expectedY;

        // Update corner based on projected vector
        var updatedCorner = new PointF
        { 
            X = candidateCornerC.X - projX,
            Y = candidateCornerC.Y - projY 
        };

        // The estimate is C minus the rotated edge vector and may fall outside the mask or the
        // frame.
        return updatedCorner;
    }

    // Helper methods
    private static (Point BoundingBoxCorner, Point CandidateCorner, Point CandidateCornerB, Point CandidateCornerC) 
        GetCornerData(PlateCornerResults cornerResults, Corner corner) => corner switch
    {
        Corner.BottomLeft => (
            cornerResults.BoundingBoxCorners.BottomLeft,
            cornerResults.CandidateCorners.BottomLeft,
            cornerResults.CandidateCorners.TopLeft,
            cornerResults.CandidateCorners.BottomRight),
        
        Corner.TopLeft => (
            cornerResults.BoundingBoxCorners.TopLeft,
            cornerResults.CandidateCorners.TopLeft,
            cornerResults.CandidateCorners.BottomLeft,
            cornerResults.CandidateCorners.TopRight),
        
        Corner.BottomRight => (
            cornerResults.BoundingBoxCorners.BottomRight,
            cornerResults.CandidateCorners.BottomRight,
            cornerResults.CandidateCorners.TopRight,
            cornerResults.CandidateCorners.BottomLeft),
        
        Corner.TopRight => (
            cornerResults.BoundingBoxCorners.TopRight,
            cornerResults.CandidateCorners.TopRight,
            cornerResults.CandidateCorners.BottomRight,
            cornerResults.CandidateCorners.TopLeft),
        
        _ => throw new ArgumentOutOfRangeException(nameof(corner), corner, null)
    };

    /// <summary>
    /// True only when all three listed box corners lie within the threshold of the candidate
    /// corners at the same positions.
    /// </summary>
    private static bool CheckFractionalLength(PlateCornerResults cornerResults, Corner corner)
    {
        // The three box corners other than the requested one, paired in the same order with the
        // three other candidates. Each pair must be closer than FractionLength in Manhattan
        // distance.
        var (oppositeCornerA, oppositeCornerB, oppositeCornerC) = GetOppositeCorners(cornerResults, corner);
        var (candidateA, candidateB, candidateC) = GetOtherCandidateCorners(cornerResults, corner);
        
        // Check opposite corner A to the matching candidate corner
        bool isLengthValidA = Math.Abs(oppositeCornerA.X - candidateA.X) + 
                              Math.Abs(oppositeCornerA.Y - candidateA.Y) < 
                              cornerResults.FractionLength;

        // Check opposite corner B to the matching candidate corner
        bool isLengthValidB = Math.Abs(oppositeCornerB.X - candidateB.X) + 
                              Math.Abs(oppositeCornerB.Y - candidateB.Y) < 
                              cornerResults.FractionLength;

        // Check opposite corner C to the matching candidate corner
        bool isLengthValidC = Math.Abs(oppositeCornerC.X - candidateC.X) + 
                              Math.Abs(oppositeCornerC.Y - candidateC.Y) < 
                              cornerResults.FractionLength;

        // All three must pass. A NaN FractionLength makes every comparison false, so the result is
        // then false.
        return isLengthValidA && isLengthValidB && isLengthValidC;
    }

    /// <summary>
    /// Returns the three candidates other than the requested corner, in BottomLeft, TopLeft,
    /// BottomRight, TopRight order, aligned with GetOppositeCorners.
    /// </summary>
    private static (Point A, Point B, Point C)
        GetOtherCandidateCorners(PlateCornerResults cornerResults, Corner corner) => corner switch
    {
        Corner.BottomLeft => (
            cornerResults.CandidateCorners.TopLeft,
            cornerResults.CandidateCorners.BottomRight,
            cornerResults.CandidateCorners.TopRight),

        Corner.TopLeft => (
            cornerResults.CandidateCorners.BottomLeft,
            cornerResults.CandidateCorners.BottomRight,
            cornerResults.CandidateCorners.TopRight),

        Corner.BottomRight => (
            cornerResults.CandidateCorners.BottomLeft,
            cornerResults.CandidateCorners.TopLeft,
            cornerResults.CandidateCorners.TopRight),

        Corner.TopRight => (
            cornerResults.CandidateCorners.BottomLeft,
            cornerResults.CandidateCorners.TopLeft,
            cornerResults.CandidateCorners.BottomRight),

        _ => throw new ArgumentOutOfRangeException(nameof(corner), corner, null)
    };

    /// <summary>
    /// Rebuilds the other three box corners from the min/max extent, with the same naming as
    /// CalculateCorners and the same order as GetOtherCandidateCorners.
    /// </summary>
    private static (Point OppositeCornerA, Point OppositeCornerB, Point OppositeCornerC) 
        GetOppositeCorners(PlateCornerResults cornerResults, Corner corner) => corner switch
    {
        Corner.BottomLeft => (
            new Point(cornerResults.MinX, cornerResults.MaxY),
            new Point(cornerResults.MaxX, cornerResults.MinY),
            new Point(cornerResults.MaxX, cornerResults.MaxY)),
        
        Corner.TopLeft => (
            new Point(cornerResults.MinX, cornerResults.MinY),
            new Point(cornerResults.MaxX, cornerResults.MinY),
            new Point(cornerResults.MaxX, cornerResults.MaxY)),
        
        Corner.BottomRight => (
            new Point(cornerResults.MinX, cornerResults.MinY),
            new Point(cornerResults.MinX, cornerResults.MaxY),
            new Point(cornerResults.MaxX, cornerResults.MaxY)),
        
        Corner.TopRight => (
            new Point(cornerResults.MinX, cornerResults.MinY),
            new Point(cornerResults.MinX, cornerResults.MaxY),
            new Point(cornerResults.MaxX, cornerResults.MinY)),
        
        _ => throw new ArgumentOutOfRangeException(nameof(corner), corner, null)
    };
    
    /// <summary>
    /// Returns p2 minus p1, component by component.
    /// </summary>
    private static (int X, int Y) GetDelta(Point p1, Point p2) => (p2.X - p1.X, p2.Y - p1.Y);

    /// <summary>
    /// Returns the same vector, per corner pair, that GetCorner computes inline as its expected
    /// vector.
    /// </summary>
    private static (double X, double Y) GetVector(PlateCornerResults cornerResults, Corner corner) => corner switch
    {
        Corner.BottomLeft or Corner.TopRight => (
            -(cornerResults.CandidateCorners.TopRight.X - cornerResults.CandidateCorners.BottomRight.X),
            cornerResults.CandidateCorners.TopRight.Y - cornerResults.CandidateCorners.BottomRight.Y),
        
        Corner.TopLeft or Corner.BottomRight => (
            -(cornerResults.CandidateCorners.TopLeft.X - cornerResults.CandidateCorners.BottomLeft.X),
            cornerResults.CandidateCorners.TopLeft.Y - cornerResults.CandidateCorners.BottomLeft.Y),
        
        _ => throw new ArgumentOutOfRangeException(nameof(corner), corner, null)
    };
  
    /// <summary>
    /// The flag is set in finally even if a disposal step throws, so any later Dispose call returns
    /// immediately.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }
 
        try
        {
            _inferenceSessionEncoder?.Dispose();
            _inferenceSessionDecoder?.Dispose();
            
            // Checking IsValueCreated avoids running the factory only to dispose its result.
            if (_preprocessorLazy.IsValueCreated)
            {
                _preprocessorLazy.Value.Dispose();
            }
            
            // Run options are disposed only after both sessions are disposed.
            _runOptions.Dispose();
            _inputOutput.Dispose();   
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// input and output of the models
    /// </summary>
    private sealed class InputOutput : IDisposable
    {
        /// <summary>
        /// The decoder's intermediate embedding input holds this many copies of the encoder's
        /// single-frame output.
        /// </summary>
        private const int DecoderBatchSize = 4;

        // Decoder input
        private readonly OrtTensorArray<float> _hasMaskInputTensor;
        /// <summary>
        /// Zero-filled 1x1x256x256 mask prompt; together with the has-mask value 0 it tells the
        /// decoder no prior mask is given.
        /// </summary>
        private readonly OrtTensorArray<float> _maskInputTensor;
        /// <summary>
        /// The same tensor object is placed in both the encoder outputs and the decoder inputs, so
        /// the encoder writes the 1x256x64x64 embeddings straight into the decoder input.
        /// </summary>
        private readonly OrtTensorArray<float> _imageEmbeddingsTensor;

        //single frame embedding to all decoders
        private readonly OrtTensorArray<float> _encoderOutputInternmEmbeddingsTensor;

        /// <summary>
        /// Public so that UpdateDecoderInputs can write the two box points before each decoder run.
        /// </summary>
        public readonly OrtTensorArray<float> PointCoordsTensor;
        /// <summary>
        /// Labels for the two box points, fixed at construction and never changed per call.
        /// </summary>
        private readonly OrtTensorArray<float> _pointLabelsTensor;
        /// <summary>
        /// Holds the original height and width, written by UpdateDecoderInputs.
        /// </summary>
        public readonly OrtTensorArray<float> OrgImSizeTensor;

        public OrtValue[] EncoderOutputTensors { get; }
        public OrtValue[] DecoderInputTensors { get; }
        /// <summary>
        /// Left mutable because EnsureCorrectOutputSize swaps in a tensor matching each new frame
        /// size.
        /// </summary>
        public OrtTensorArray<float> DecoderOutputMaskTensor;
        /// <summary>
        /// Its single entry must always refer to the current DecoderOutputMaskTensor;
        /// EnsureCorrectOutputSize updates both together.
        /// </summary>
        public OrtValue[] DecoderOutputTensors { get; }

        //batchsize embeding of the model
        private readonly OrtTensorArray<float> _decoderInputInternmEmbeddingsTensor;

        public InputOutput()
        {
            // Value 0 with shape [1]: no previous mask is supplied to the decoder.
            _hasMaskInputTensor = new OrtTensorArray<float>([0], [1]);
            _maskInputTensor = new OrtTensorArray<float>([1L, 1, 256, 256]);
            _imageEmbeddingsTensor = new OrtTensorArray<float>([1L, 256, 64, 64]);
            // Receives the encoder's second output as a single frame, 1x64x64x160.
            _encoderOutputInternmEmbeddingsTensor = new OrtTensorArray<float>([1, 64, 64, 160]);
            
            // Batch-sized copy target, 4x1x64x64x160, filled by CopyExpandEmbeddings before each
            // decoder run.
            _decoderInputInternmEmbeddingsTensor = new OrtTensorArray<float>([4, 1, 64, 64, 160]);
            PointCoordsTensor = new OrtTensorArray<float>([1, 2, 2]);
            
            // Values 2 and 3 with shape 1x2, one label for each box corner in PointCoordsTensor.
            _pointLabelsTensor = new OrtTensorArray<float>([2f, 3], [1, 2]);
            OrgImSizeTensor = new OrtTensorArray<float>([2]);
            // The initial 256x256 shape is replaced on the first frame of any other size.
            DecoderOutputMaskTensor = new OrtTensorArray<float>([1, 1, 256, 256]);
                
            // Order must match the encoder session's OutputNames, because outputs are bound by
            // position.
            EncoderOutputTensors =
            [
                _imageEmbeddingsTensor,
                _encoderOutputInternmEmbeddingsTensor
            ];
            
            // Positional binding: this order must match the decoder session's InputNames.
            DecoderInputTensors =
            [
                _imageEmbeddingsTensor,
                _decoderInputInternmEmbeddingsTensor,
                PointCoordsTensor,
                _pointLabelsTensor,
                _maskInputTensor,
                _hasMaskInputTensor,
                OrgImSizeTensor
            ];
            
            // Holds the mask tensor only, matching the single output name requested in Detect.
            DecoderOutputTensors =
            [
                DecoderOutputMaskTensor
            ];
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // Disposes every tensor the constructor created, including the replacement mask tensor
            // if one was made.
            _hasMaskInputTensor?.Dispose();
            _maskInputTensor?.Dispose();
            _imageEmbeddingsTensor?.Dispose();
            _decoderInputInternmEmbeddingsTensor.Dispose();
            _encoderOutputInternmEmbeddingsTensor?.Dispose();
            PointCoordsTensor?.Dispose();
            _pointLabelsTensor?.Dispose();
            OrgImSizeTensor?.Dispose();
            DecoderOutputMaskTensor?.Dispose();
        }

        /// <summary>
        /// Ensures the mask tensor to be of correct size (Size of original image).
        /// </summary>
        /// <param name="orgImageSize">Original size of the image.</param>
        public void EnsureCorrectOutputSize(Size orgImageSize)
        {
            // Element count and width are compared, so only a frame of the same size keeps the
            // existing tensor.
            if (DecoderOutputMaskTensor.Length == orgImageSize.Width * orgImageSize.Height
                && DecoderOutputMaskTensor.Shape[3] == orgImageSize.Width)
            {
                // A same-size frame keeps the existing tensor, so no allocation happens per call.
                return;
            }

            // The old tensor is disposed, and the new one is stored in both the field and the
            // output array so the next decoder run writes into it. Example: 1280x720 gives shape
            // 1x1x720x1280, which is 921600 elements.
            DecoderOutputMaskTensor.Dispose();
            DecoderOutputTensors[0] = DecoderOutputMaskTensor = 
                new OrtTensorArray<float>([1, 1, orgImageSize.Height, orgImageSize.Width]);
        }

        /// <summary>
        /// Copies and expands the embeding to desired batchsize of the model.
        /// </summary>
        public void CopyExpandEmbeddings()
        {
            // Fills the decoder's batch-sized embedding buffer from the encoder's single-frame
            // output, with DecoderBatchSize as the count.
            ArrayHelper.ExpandArray<float>(
                _encoderOutputInternmEmbeddingsTensor.Array,
                _decoderInputInternmEmbeddingsTensor.Array,
                DecoderBatchSize);
        }
    }
}
