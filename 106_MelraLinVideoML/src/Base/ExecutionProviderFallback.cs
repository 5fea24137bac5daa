using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.Video.Core.ML;

namespace MelraLin.Video.ML.Base;

/// <summary>
/// Decides what to do after an inference run has failed on a TensorRT engine failure,
/// by stepping down to the next execution provider rather than simply giving up.
/// Extracted as a pure function so it is unit-testable in isolation.
/// </summary>
public static class ExecutionProviderFallback
{
    /// <summary>
    /// Returns the next execution provider to try after <paramref name="error"/>, or
    /// <see langword="null"/> when there is nothing further to fall back to — in which
    /// case the caller should let the failure propagate normally.
    /// Only TensorRT steps down, to CUDA; every other provider yields <see langword="null"/>.
    /// </summary>
    public static ExecutionProviderConfig? AfterFailure(
        ExecutionProviderConfig current,
        Exception error)
    {
        // Only failures classified as TensorRTEngine trigger a step-down. Any other exception,
        // including an InferenceException of another kind, returns null.
        if (error is not InferenceException { Kind: InferenceFailureKind.TensorRTEngine })
            return null;

        // Every other setting is carried over by the with-copy, and only the provider changes.
        if (current.Provider == ExecutionProviderEnum.TensorRT)
            return current with { Provider = ExecutionProviderEnum.CUDA };

        // Nowhere left to step down to.
        return null;
    }
}
