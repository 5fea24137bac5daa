/*
 * Builds plate detector services that share the injected preprocessor factory and ONNX runtime
 * model. Each call creates a new service with its own batch size and execution provider, which
 * default to a batch size of 1 on CUDA.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

using MelraLin.Video.Core.ML;
using MelraLin.Video.ML.Base;

namespace MelraLin.Video.ML.Plate
{
    public sealed class PlateBoundingBoxDetectorFactory : IPlateBoundingBoxDetectorFactory
    {
        private readonly IPreprocessorFactory _preprocessorFactory;
        private readonly OnnxRuntimeModel _onnxRuntimeModel;

        public PlateBoundingBoxDetectorFactory(IPreprocessorFactory preprocessorFactory, OnnxRuntimeModel onnxRuntimeModel)
        {
            _preprocessorFactory = preprocessorFactory;
            _onnxRuntimeModel = onnxRuntimeModel;
        }

        public IPlateBoundingBoxDetectorService CreatePlateBoundingBoxDetectorService(int batchSize = 1, ExecutionProviderEnum executionProviderEnum = ExecutionProviderEnum.CUDA)
        {
            IPreprocessorFactory preprocessorFactory = _preprocessorFactory;
            var onnxRuntimeModel = _onnxRuntimeModel;
            // No model definition is passed, so the service falls back to
            // PlateBoundingBoxModelDefinition.Yolo. The factory keeps no reference to the service,
            // so disposing it is up to the caller.
            var yoloV4TinyDetector = new PlateBoundingBoxDetectorService(preprocessorFactory, onnxRuntimeModel, new ExecutionProviderConfig(executionProviderEnum), batchSize: batchSize);
            return yoloV4TinyDetector;
        }
    }
}
