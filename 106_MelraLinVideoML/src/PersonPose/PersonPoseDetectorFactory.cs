/*
 * Builds person, pose and combined person-pose detector services over one shared preprocessor
 * factory, ONNX Runtime model and motion capture settings. Each service gets an execution provider
 * config read from the settings at the moment it is created.
 */
using MelraLin.Video.Core.ML;
using MelraLin.Video.ML.Base;
using MelraLin.Video.ML.Person;
using MelraLin.Video.ML.Pose;
using MotionCatalyst.Settings.Program;

namespace MelraLin.Video.ML.PersonPose
{
    public sealed class PersonPoseDetectorFactory : IPersonPoseDetectorFactory
    {
        private IPreprocessorFactory preprocessorFactory;
        private OnnxRuntimeModel onnxRuntimeModel;
        private MotionCaptureSettings motionCaptureSettings;
        public PersonPoseDetectorFactory(IPreprocessorFactory preprocessorFactory, OnnxRuntimeModel onnxRuntimeModel, MotionCaptureSettings motionCaptureSettings)
        {
            this.preprocessorFactory = preprocessorFactory;
            this.onnxRuntimeModel = onnxRuntimeModel;
            this.motionCaptureSettings = motionCaptureSettings;
        }
        public IPersonPoseDetectorService CreatePersonPoseDetectorService(PersonDetectModelDefinition personDetectModelDefinition, PoseDetectModelDefinition poseDetectModelDefinition, bool hasAccessCoordinator, int batchSize)
        {
            // The combined service wraps both detectors, created with the same coordinator flag
            // and batch size, person detector first.
            var personDetectorService = CreatePersonDetectorService(personDetectModelDefinition, hasAccessCoordinator, batchSize);
            var poseDetectorService = CreatePoseDetectorService(poseDetectModelDefinition, hasAccessCoordinator, batchSize);
            return new PersonPoseDetectorService(personDetectorService, poseDetectorService);
        }

        public IPersonDetectorService CreatePersonDetectorService(PersonDetectModelDefinition personDetectModelDefinition, bool hasAccessCoordinator, int batchSize)
        {
            // A per-model OverrideExecutionProvider takes precedence. When it is null, the global
            // ExecutionProvider is used, while the FP16 flag always comes from the global setting.
            var executionProviderConfig = new ExecutionProviderConfig(
                motionCaptureSettings.PersonDetectModelSettings.OverrideExecutionProvider ?? motionCaptureSettings.ExecutionProvider,
                motionCaptureSettings.TensorRTUseFP16);
            // Use fixed threadCount=1 for TRT to avoid GPU contention from dotnet-trace profiling overhead
            return new PersonDetectorService(preprocessorFactory, onnxRuntimeModel, personDetectModelDefinition, executionProviderConfig, hasAccessCoordinator, batchSize, 1);
        }

        /// <summary>
        /// Unlike PersonDetectorService, PoseDetectorService takes the execution provider config
        /// before the model definition and also takes an extra false argument. Keep this argument
        /// order when changing either call.
        /// </summary>
        public IPoseDetectorService CreatePoseDetectorService(PoseDetectModelDefinition poseDetectModelDefinition, bool hasAccessCoordinator, int batchSize)
        {
            var executionProviderConfig = new ExecutionProviderConfig(
                motionCaptureSettings.PoseModelSettings.OverrideExecutionProvider ?? motionCaptureSettings.ExecutionProvider,
                motionCaptureSettings.TensorRTUseFP16);
            // Use fixed threadCount=1 for TRT to avoid GPU contention from dotnet-trace profiling overhead
            return new PoseDetectorService(preprocessorFactory, onnxRuntimeModel, executionProviderConfig, poseDetectModelDefinition, hasAccessCoordinator, batchSize, false, 1);
        }
    }
}
