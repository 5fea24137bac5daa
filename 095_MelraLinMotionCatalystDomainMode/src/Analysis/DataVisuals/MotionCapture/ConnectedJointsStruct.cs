/*
 * Pairs two Halpe26 keypoints as one connection, compared by value as a record struct.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

using PersonPose;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;

public record struct ConnectedJointsStruct
{
    public Halpe26Keypoint Joint1;

    public Halpe26Keypoint Joint2;
}
