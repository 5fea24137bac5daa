/*
 * Computes a center of mass from Halpe26 keypoint positions, per-keypoint confidences, body mass
 * and gender. The nullable result allows for no point.
 */
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.Utils.Types;

namespace TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;

public interface IMotionCaptureCenterOfMassModel
{
    Vector3? Calculate(
        Dictionary<Halpe26Keypoint, Vector3?> keyPointsCoordinates,
        float[] keyPointsConfidence,
        double bodyMass,
        GenderEnum gender);
}
