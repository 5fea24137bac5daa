/*
 * Holds a skeleton's joint view models keyed by Halpe26 keypoint, and applies new joint positions
 * together with the source image size. A position may be null for a keypoint, as Vector3? allows.
 * Validity, image size and aspect ratio are settable, while visual scale is read-only.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.Utils.Types;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

public interface IKinematicVM
{
    Dictionary<Halpe26Keypoint, IJointVM> Joints { get; }
    public bool IsValid { get; set; }
    void ApplyTransforms(Dictionary<Halpe26Keypoint, Vector3?> jointPositions, Size imageSize);
    Size ImageSize { get; set; }
    float AspectRatio { get; set; }
    float VisualScale { get; }

    /// <summary>
    ///     Raised when the joint bone visuals are (re)created
    /// </summary>
    event Action JointsChanged;
}
