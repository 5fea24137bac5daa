namespace MelraLin.Video.ML.Preprocessing;

using System;
using MelraLin.Video.ML.Base;
using SharpDX.Direct3D12;

/// <summary>
/// Extended preprocessor interface for zero-copy output paths (GPU-native pipelines).
/// Implementations produce an OrtValue backed by GPU memory rather than a CPU-mapped byte array.
/// </summary>
public interface IPreprocessorZeroCopy : IPreprocessor
{
    /// <summary>
    /// When true, PreprocessAndConvertToOrtValue can return an OrtValue whose data lives on the GPU.
    /// </summary>
    bool IsZeroCopyAvailable { get; }

    /// <summary>CUDA stream handle for async GPU execution. Zero means default stream.</summary>
    nint CudaStream => IntPtr.Zero;

    /// <summary>
    /// Wire the D3D12 command queue used by the DML inference session so the preprocessor can
    /// synchronize its output with DML's command stream.
    /// Must be called after ORT session creation, before the first inference.
    /// </summary>
    void SetDmlCommandQueue(CommandQueue dmlCommandQueue) { }
}
