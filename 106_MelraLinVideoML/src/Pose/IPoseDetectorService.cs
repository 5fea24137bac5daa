using System.Drawing;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Pose;
using MelraLin.Video.Core;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.ML.Pose;

/// <summary>
/// Detects the skeletal keypoints of persons visible in a still image.
/// </summary>
public interface IPoseDetectorService :
    IDisposable
{
    /// <summary>
    /// Runs the detection and returns the result.
    /// The Ref{NativeImage} is needed because ImageProcessingTransforms may be getting associated with it.
    /// </summary>
    /// <param name="personBoundingBox">
    /// Optional nominal person bounding box in pixel coordinates.
    /// </param>
    PoseDetectionResult Detect(
        Ref<NativeImage> image,
        ImageProcessingTransforms imageTransforms,
        RectangleF? personBoundingBox = null);

    /// <summary>
    /// Must complete before any detection call.
    /// </summary>
    Task InitializeAsync();

    /// <summary>
    /// Detects poses for the supplied images in one pass.
    /// </summary>
    PoseDetectionResult[] DetectBatch(
        RefArray<NativeImage> images,
        ImageProcessingTransforms[] imageTransforms,
        RectangleF[] personBoundingBoxes);

    /// <summary>Describes the ML model this service runs.</summary>
    PoseDetectModelDefinition ModelDefinition { get; }

    /// <summary>
    /// <see langword="true"/> when the service supports the begin/end pipelined
    /// inference path. Callers should use this flag to decide whether to use
    /// <see cref="BeginPreprocessBatch"/> / <see cref="EndPreprocessAndDetectBatch"/>
    /// or the traditional synchronous <see cref="DetectBatch"/>.
    /// </summary>
    bool IsPipeliningSupported { get; }

    /// <summary>
    /// Starts preprocessing for the supplied batch and dispatches it on the GPU.
    /// Must be followed by exactly one call to <see cref="EndPreprocessAndDetectBatch"/>.
    /// </summary>
    void BeginPreprocessBatch(
        RefArray<NativeImage> images,
        ImageProcessingTransforms[] imageTransforms,
        RectangleF[] personBoundingBoxes);

    /// <summary>
    /// Completes the work started by <see cref="BeginPreprocessBatch"/>,
    /// then returns one <see cref="PoseDetectionResult"/> per image in input order.
    /// <paramref name="actualBatchSize"/> must equal the count passed to
    /// <see cref="BeginPreprocessBatch"/>.
    /// </summary>
    PoseDetectionResult[] EndPreprocessAndDetectBatch(int actualBatchSize);

}
