/*
 * Builds plate mask detector services that share the injected preprocessor factory and ONNX
 * runtime model, and differ only in the execution provider chosen per call.
 */
using MelraLin.Video.ML.Base;
using MelraLin.Video.Core.ML;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using Microsoft.ML.OnnxRuntime;

namespace MelraLin.Video.ML.Plate;

public sealed class PlateMaskDetectorFactory
    (
        IPreprocessorFactory preprocessorFactory,
        OnnxRuntimeModel onnxRuntimeModel
    ) : IPlateMaskDetectorFactory
{
    /// <summary>
    /// Callers that pass no argument get DirectML, and each call returns a new service instance.
    /// </summary>
    public IPlateMaskDetectorService CreatePlateMaskDetectorService(ExecutionProviderEnum executionProviderEnum = ExecutionProviderEnum.DirectML)
    {
        // Both model definitions are passed as null rather than as a named definition such as SAM.
        return new PlateMaskDetectorService(
            preprocessorFactory,
            onnxRuntimeModel,
            new ExecutionProviderConfig(executionProviderEnum, false),
            default(PlateMaskDecoderModelDefinition?),
            default(PlateMaskEncoderModelDefinition?)
            );
    }
}
