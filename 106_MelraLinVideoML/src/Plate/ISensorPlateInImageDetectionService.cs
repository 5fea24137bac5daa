/*
 * Picks the best plate detection from an array of images, or returns null, and lists calibration
 * model metadata.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.PlateDetector;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.ML.Plate;

public interface ISensorPlateInImageDetectionService
{
    DetectionResult? DetectBest(Ref<NativeImage>[] images);

    public record struct DetectionResult(
        int frameIndex,
        float Confidence,
        List<PointF> Corners,
        CalibrationElapsedTimes CalibrationElapsedTimes)
    {
        /// <summary>
        /// Declaring properties with the positional names replaces the generated init-only ones, so
        /// every field of the result stays settable after construction.
        /// </summary>
        public int frameIndex { get; set; } = frameIndex;
        public float Confidence { get; set; } = Confidence;
        public List<PointF> Corners { get; set; } = Corners;
        public CalibrationElapsedTimes CalibrationElapsedTimes { get; set; } = CalibrationElapsedTimes;
    }

    IEnumerable<CalibrationModelDto> GetModelsMetadata();
}
