/*
 * Finds a sensor plate across a set of frames in two stages: a bounding-box detector scores every
 * frame, and only the frame with the most confident box goes, together with that box, to a mask
 * detector that returns the plate's corners. Both detectors are created once in the constructor
 * and reused by every call. GetModelsMetadata reports the names, versions and parameters of the
 * models involved.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.PlateDetector;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Core.ML;
using TelnoRen.Utilities.Ref;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelraLin.Video.ML.Plate;

public sealed class SensorPlateInImageDetectionService : ISensorPlateInImageDetectionService
{
    private readonly IPlateBoundingBoxDetectorService _plateBoundingBoxDetectorService;
    private readonly IPlateMaskDetectorService _plateMaskDetectorService;
    private readonly SAMDetectConfiguration _samParameters;
    private readonly YOLODetectConfiguration _yoloParameters;

    /// <summary>
    /// Throws ArgumentNullException for either null factory; the box detector is built for batch
    /// size 1 and both detectors run on DirectML for the lifetime of this instance.
    /// </summary>
    public SensorPlateInImageDetectionService(IPlateBoundingBoxDetectorFactory plateBoundingBoxDetectorFactory, IPlateMaskDetectorFactory plateMaskDetectorFactory)
    {
        ArgumentNullException.ThrowIfNull(plateBoundingBoxDetectorFactory);
        ArgumentNullException.ThrowIfNull(plateMaskDetectorFactory);

        _plateBoundingBoxDetectorService = plateBoundingBoxDetectorFactory
            .CreatePlateBoundingBoxDetectorService(
                batchSize: 1, executionProviderEnum: MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.ExecutionProviderEnum.DirectML);


        _plateMaskDetectorService = plateMaskDetectorFactory
            .CreatePlateMaskDetectorService(MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.ExecutionProviderEnum.DirectML);

        // This same object is passed to every mask detection and reported by GetModelsMetadata, so
        // both always show MaxDiagonalFraction 3.
        _samParameters = new SAMDetectConfiguration
        {
            MaxDiagonalFraction = 3
        };
        // Read only by GetModelsMetadata; DetectBest builds a fresh default configuration for each
        // frame, so the reported values match detection only while both use defaults.
        _yoloParameters = new YOLODetectConfiguration();
    }
    public ISensorPlateInImageDetectionService.DetectionResult? DetectBest(Ref<NativeImage>[] images)
    {
        YOLOV4Result? bestYoloResult = null;
        Ref<NativeImage>? bestImage = null;
        int bestVideoIndex = -1;

        // The wrapper is disposed at method exit, including the early null returns and exceptions,
        // and it covers the caller's array, so the caller hands its frame references over; each
        // detector call receives its own Share().
        using var _ = new RefArray<NativeImage>(images);

        for (var i = 0; i < images.Length; i++)
        {
            var image = images[i];

            // MaxBy returns null when the detector finds nothing in a frame, and that frame is
            // skipped.
            var yoloResult = _plateBoundingBoxDetectorService
                .Detect(image.Share(), new YOLODetectConfiguration()).MaxBy(res => res.Confidence);

            if (yoloResult is null)
                continue;

            // Only a strictly greater confidence wins, so ties keep the earlier frame and a
            // confidence of 0 or less never counts; for confidences 0.7, 0.9, 0.9, frame 1 is
            // chosen.
            var currentBestConfidence = bestYoloResult?.Confidence ?? 0;
            if (yoloResult.Confidence <= currentBestConfidence)
                continue;

            bestYoloResult = yoloResult;
            bestImage = image;
            bestVideoIndex = i;
        }

        // Null is returned when images is empty or no frame produced a box with positive
        // confidence.
        if (bestYoloResult == null || bestImage is null)
            return null;

        var samResult = _plateMaskDetectorService.Detect(bestImage.Value.Share(), bestYoloResult, _samParameters);

        // An empty corner list means no plate; a non-empty one is read at indexes 0 to 3 below, so
        // it must hold at least four points.
        if (samResult.Corners.Length == 0)
            return null;

        // Confidence and the box timing come from the chosen frame's box result; the other three
        // timings come from the mask result.
        return
             new ISensorPlateInImageDetectionService.DetectionResult(
                 frameIndex: bestVideoIndex,
                 Confidence: bestYoloResult.Confidence,
                 Corners:
                 [
                     new PointF(samResult.Corners[0].X, samResult.Corners[0].Y),
                     new PointF(samResult.Corners[1].X, samResult.Corners[1].Y),
                     new PointF(samResult.Corners[2].X, samResult.Corners[2].Y),
                     new PointF(samResult.Corners[3].X, samResult.Corners[3].Y)
                 ],
                 CalibrationElapsedTimes: new CalibrationElapsedTimes
                 {
                     YoloElapsedMilliseconds = bestYoloResult.ElapsedMilliseconds,
                     SamEncoderElapsedMilliseconds = samResult.EncoderElapsedMilliseconds,
                     SamDecoderElapsedMilliseconds = samResult.DecoderElapsedMilliseconds,
                     CornerDetectionElapsedMilliseconds = samResult.CornerDetectionElapsedMilliseconds,
                 }
             );
    }

    /// <summary>
    /// Returns three entries in a fixed order: box detector, mask detector, and a corner step whose
    /// name and version are constant strings.
    /// </summary>
    public IEnumerable<CalibrationModelDto> GetModelsMetadata()
    {
        CalibrationModelDto plateBoundModel = new()
        {
            Name = _plateBoundingBoxDetectorService.ModelName,
            Version = new CalibrationModelVersionDto()
            {
                Default = _plateBoundingBoxDetectorService.Version
            },
            CalibrationModelParameters = new CalibrationModelParametersDto()
            {
                BatchSize = _plateBoundingBoxDetectorService.BatchSize,
                IouThreshold = _yoloParameters.IoUThreshold,
                ScoreThreshold = _yoloParameters.ScoreThreshold
            }
        };

        CalibrationModelDto plateMaskModel = new()
        {
            Name = _plateMaskDetectorService.ModelName,
            Version = new CalibrationModelVersionDto()
            {
                Encoder = _plateMaskDetectorService.EncoderVersion,
                Decoder = _plateMaskDetectorService.DecoderVersion
            },
            CalibrationModelParameters = new CalibrationModelParametersDto()
            {
                Backbone = _plateMaskDetectorService.Backbone,
                BatchSize = _plateMaskDetectorService.BatchSize,
            }
        };

        CalibrationModelDto cornerModel = new()
        {
            Name = "corner-detection",
            Version = new CalibrationModelVersionDto()
            {
                Default = "v1"
            },
            CalibrationModelParameters = new CalibrationModelParametersDto()
            {
                MaxDiagonalFraction = _samParameters.MaxDiagonalFraction
            }
        };

        return [plateBoundModel, plateMaskModel, cornerModel];
    }
}
