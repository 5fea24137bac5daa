/*
 * Declares a factory contract that creates a plate mask detector service, defaulting to the
 * DirectML execution provider.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.Video.Core.ML;

namespace MelraLin.Video.ML.Plate;

public interface IPlateMaskDetectorFactory
{
    IPlateMaskDetectorService CreatePlateMaskDetectorService(
        ExecutionProviderEnum executionProviderEnum = ExecutionProviderEnum.DirectML);
}
