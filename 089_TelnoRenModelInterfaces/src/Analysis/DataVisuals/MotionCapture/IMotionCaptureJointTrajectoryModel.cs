/*
 * Holds trajectory contracts keyed by Halpe26 joint. The base interface starts a joint's
 * trajectory as a stream of Line arrays. The live variant adds pushing single Point3D points and
 * removing a joint's trajectory.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Components;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using System.Reactive;

namespace TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;

public interface IMotionCaptureJointTrajectoryBaseModel
{
    IObservable<Line[]> InitializeTrajectory(Halpe26Keypoint joint);
}

public interface IMotionCaptureJointTrajectoryLiveModel : IMotionCaptureJointTrajectoryBaseModel
{
    void AddTrajectoryPoint(Halpe26Keypoint joint, Point3D point);

    void RemoveTrajectory(Halpe26Keypoint joint);
}
