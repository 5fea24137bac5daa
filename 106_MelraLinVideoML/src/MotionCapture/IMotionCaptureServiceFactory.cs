/*
 * Creates a motion capture service from a person detection model, a pose detection model and a
 * batch size.
 */
using MelraLin.Video.ML.Person;
using MelraLin.Video.ML.Pose;

namespace MelraLin.Video.ML.MotionCapture;

public interface IMotionCaptureServiceFactory
{
    IMotionCaptureService CreateMotionCaptureService(PersonDetectModelDefinition personDetectModelDefinition, PoseDetectModelDefinition poseDetectModelDefinition, int batchSize);
}
