/*
 * Creates either a combined person-and-pose detector or a person or pose detector alone. Each
 * takes its model definitions, an access coordinator flag and a batch size.
 */
using MelraLin.Video.ML.Person;
using MelraLin.Video.ML.Pose;

namespace MelraLin.Video.ML.PersonPose;

public interface IPersonPoseDetectorFactory
{
    IPersonPoseDetectorService CreatePersonPoseDetectorService(PersonDetectModelDefinition personDetectModelDefinition, PoseDetectModelDefinition poseDetectModelDefinition, bool hasAccessCoordinator, int batchSize);

    IPersonDetectorService CreatePersonDetectorService(PersonDetectModelDefinition personDetectModelDefinition, bool hasAccessCoordinator, int batchSize);

    IPoseDetectorService CreatePoseDetectorService(PoseDetectModelDefinition poseDetectModelDefinition, bool hasAccessCoordinator, int batchSize);
}
