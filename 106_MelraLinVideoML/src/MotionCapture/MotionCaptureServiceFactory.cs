/*
 * Creates batch motion-capture services that all share one batch processing coordinator, made once
 * in the constructor. Each call passes the requested batch size through an optional limit, builds
 * a person/pose detector with access coordination on, and wraps it in a MotionCaptureService with
 * no MJPEG decoder.
 */
using MelraLin.Video.Common;
using MelraLin.Video.ML.Person;
using MelraLin.Video.ML.PersonPose;
using MelraLin.Video.ML.Pose;
using MelraLin.Collect.Core.Video;
using TelnoRen.Model.Interfaces.BatchProcessing;

namespace MelraLin.Video.ML.MotionCapture;

public sealed class MotionCaptureServiceFactory : IMotionCaptureServiceFactory
{

    public MotionCaptureServiceFactory(
        IPersonPoseDetectorFactory personPoseDetectorServiceFactory,
        IBatchProcessingCoordinatorFactory batchProcessingCoordinatorFactory,
        IBatchSizeLimit? batchSizeLimit = null)
    {
        _personPoseDetectorServiceFactory = personPoseDetectorServiceFactory;
        _batchSizeLimit = batchSizeLimit;
        // The coordinator is created once here, so every service from this factory uses the same
        // instance.
        _batchProcessingCoordinator = batchProcessingCoordinatorFactory.Create();
    }

    public IMotionCaptureService CreateMotionCaptureService(
        PersonDetectModelDefinition personDetectModelDefinition,
        PoseDetectModelDefinition poseDetectModelDefinition,
        int batchSize)
    {
        // Without a configured limit the requested batch size is used unchanged.
        batchSize = _batchSizeLimit?.Apply(batchSize) ?? batchSize;

        var personPoseDetectorService = _personPoseDetectorServiceFactory.CreatePersonPoseDetectorService(
            personDetectModelDefinition,
            poseDetectModelDefinition,
            hasAccessCoordinator: true,
            batchSize: batchSize);

        // No decoder is passed, so the service starts without one until
        // CheckAndCreateDecoderIfNeeded sets it.
        return new MotionCaptureService(personPoseDetectorService, _batchProcessingCoordinator);
    }

    private readonly IPersonPoseDetectorFactory _personPoseDetectorServiceFactory;
    private readonly IBatchSizeLimit? _batchSizeLimit;
    private readonly IBatchProcessingCoordinator _batchProcessingCoordinator;
}
