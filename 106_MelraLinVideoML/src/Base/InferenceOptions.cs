/*
 * Immutable settings for one inference setup: model, execution provider, batch size defaulting to
 * one, optional flags and a CUDA stream.
 */
using MelraLin.Video.Core.ML;

namespace MelraLin.Video.ML.Base;

public sealed record InferenceOptions(
    IOnnxModelDefinition ModelDefinition,
    ExecutionProviderConfig ExecutionProviderConfig,
    int BatchSize = 1,
    bool HasAccessCoordinator = false,
    bool EnableIOBinding = false,
    nint CudaStream = default); // 0 = default stream
