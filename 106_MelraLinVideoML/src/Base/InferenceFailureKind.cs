using MelraLin.Video.ML.Base;
using Microsoft.ML.OnnxRuntime;

namespace MelraLin.Video.ML.Base;

/// <summary>
/// Decides whether a failure ends the GPU session, switches backend, or is rethrown.
/// </summary>
public enum InferenceFailureKind
{
    Unknown,             // not one of the recognized device/EP failures; let the stack escalate
    DeviceUnresponsive,  // GPU hung/timeout or device removed
    TensorRTEngine,      // TRT EP refused the model/GPU; fall back to next backend, skip retrying TRT
}
