/*
 * Carries the pose-inference run options: execution provider, batch size, person detector and
 * TensorRT FP16 use.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture
{
    public sealed record MotionCaptureRuntimeSettings
    (
        ExecutionProviderEnum ExecutionProvider,
        int BatchSize,
        PersonDetectModelEnum PersonDetectModel,
        bool UseFp16TensorRt
    );
}
