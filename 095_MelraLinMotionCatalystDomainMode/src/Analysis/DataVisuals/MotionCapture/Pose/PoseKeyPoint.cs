/*
 * One named pose key point, with its X and Y position and its detection score.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Person;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.PersonPose;
using MelraLin.Utils.Types;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Pose;

public sealed record PoseKeyPoint(
string Name,
float X,
float Y,
float Score
);
