using Microsoft.ML.OnnxRuntime;
using TelnoRen.Utilities.Ref;
using MelraLin.Video.Filtering;

namespace MelraLin.Video.ML.Preprocessing;

/// <summary>
/// Holds the result of a pipelined preprocessing operation.
/// </summary>
internal sealed record CompletedPreprocessWork(
    Ref<OrtValue> Result,
    long FenceValue,
    int BufferIndex,
    DeviceWithPools Device) : IDisposable
{
	/// <summary>
	/// Releases only the tensor reference; the buffer semaphore for BufferIndex is not released
	/// here, so callers that drop work this way must release it themselves.
	/// </summary>
	public void Dispose() => Result.Dispose();
}
