/*
 * Declares a disposable wrapper over an ONNX Runtime session. It exposes the input and output
 * names and runs with output values the caller supplies. It also hands out a SemaphoreSlim lock
 * and reports whether it has been invalidated.
 */
using Microsoft.ML.OnnxRuntime;

namespace MelraLin.Video.ML.Base;

public interface IInferenceSessionWrapper : IDisposable
{
    IReadOnlyList<string> InputNames { get; }
    IReadOnlyList<string> OutputNames { get; }

    void Run(RunOptions runOptions, IReadOnlyCollection<string>? inputNames,
        IReadOnlyCollection<OrtValue> inputValues, IReadOnlyCollection<string> outputNames,
        IReadOnlyCollection<OrtValue> outputValues, OnnxRuntimeModel onnxRuntimeModel);

    SemaphoreSlim GetInferenceSessionLock();
    
    bool IsInvalidated { get; }
}
