using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Person;
using MelraLin.Video.Core;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.ML.Person;

public interface IPersonDetectorService : IDisposable
{
    /// <summary>
    /// scoreCutoff drops detections whose score falls below it.
    /// </summary>
    List<PersonDetectionResult> Detect(Ref<NativeImage> image,
        ImageProcessingTransforms imageTransforms,
        double scoreCutoff);

    Task InitializeAsync();
    /// <summary>
    /// The result holds one list for each input image, in the same order.
    /// </summary>
    List<PersonDetectionResult>[] DetectBatch(RefArray<NativeImage> images,
        ImageProcessingTransforms[] imageTransforms,
        double scoreCutoff);

    PersonDetectModelDefinition ModelDefinition { get; }
    
    /// <summary>
    /// True if <see cref="IPreprocessor"/> supports pipelined preprocessing of GPU/GPU tensors to prepare for the next detect operation
    /// </summary>
    bool IsPipeliningSupported { get; }
    /// <summary>
    /// Allowed only when IsPipeliningSupported is true; each call must be followed by one
    /// EndPreprocessAndDetectBatch.
    /// </summary>
    void BeginPreprocessBatch(RefArray<NativeImage> images, ImageProcessingTransforms[] imageTransforms);
    /// <summary>
    /// actualBatchSize can be smaller than the batch that was begun, for a final partial batch.
    /// </summary>
    List<PersonDetectionResult>[] EndPreprocessAndDetectBatch(int actualBatchSize, double scoreCutoff);
}
