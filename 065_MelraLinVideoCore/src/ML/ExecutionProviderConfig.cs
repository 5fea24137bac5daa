/*
 * Bundles a chosen execution provider with a TensorRT FP16 flag, off by default.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

namespace MelraLin.Video.Core.ML;

public readonly record struct ExecutionProviderConfig (ExecutionProviderEnum Provider, bool TensorRTUseFP16 = false)
{
}
