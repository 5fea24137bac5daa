/*
 * Names four provider options; CPU is zero, so the default value selects CPU.
 */
namespace MelraLin.Video.Core;

public enum ExecutionProviderEnum
{
    CPU = 0 ,
    /// <summary>
    /// The remaining members number implicitly upward: DirectML 1, TensorRT 2, CUDA 3.
    /// </summary>
    DirectML,
    TensorRT,
    CUDA
}
