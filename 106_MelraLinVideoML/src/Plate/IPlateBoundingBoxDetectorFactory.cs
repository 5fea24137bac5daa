/*
 * Declares a factory contract whose one method creates a plate bounding-box detector service.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.Video.Core.ML;

namespace MelraLin.Video.ML.Plate;

public interface IPlateBoundingBoxDetectorFactory
{
    /// <summary>
    /// Omitted arguments mean a batch size of 1 on DirectML.
    /// </summary>
    IPlateBoundingBoxDetectorService CreatePlateBoundingBoxDetectorService(
        int batchSize = 1,
        ExecutionProviderEnum executionProviderEnum = ExecutionProviderEnum.DirectML);
}
