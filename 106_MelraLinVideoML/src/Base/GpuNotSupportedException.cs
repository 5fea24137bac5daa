namespace MelraLin.Video.ML.Base;

/// <summary>
/// Thrown when a GPU inference path cannot run. Lets callers treat this as
/// "no GPU path available" and fall back to CPU rather than erroring hard.
/// </summary>
public sealed class GpuNotSupportedException(string message) : PlatformNotSupportedException(message);
