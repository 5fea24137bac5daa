/*
 * Keypoint labels of the Halpe 26-point body model. None takes value 0, so the 26 keypoints run 1
 * (Nose) to 26 (RightHeel) and default(Halpe26Keypoint) is None.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose
{
    public enum Halpe26Keypoint
    {
        None,
        Nose,
        LeftEye,
        RightEye,
        LeftEar,
        RightEar,
        LeftShoulder,
        RightShoulder,
        LeftElbow,
        RightElbow,
        LeftWrist,
        RightWrist,
        LeftHip,
        RightHip,
        LeftKnee,
        RightKnee,
        LeftAnkle,
        RightAnkle,
        Head,
        Neck,
        Hip,
        LeftBigToe,
        RightBigToe,
        LeftSmallToe,
        RightSmallToe,
        LeftHeel,
        RightHeel,
    }
}
