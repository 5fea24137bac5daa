using System.Windows.Media.Media3D;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.Utils.Types;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

/// <summary>
/// A single Halpe26 joint visual.
/// </summary>
public interface IJointVM
{
    Halpe26Keypoint Joint { get; }
    /// <summary>
    /// Null when the joint was not detected in the current frame.
    /// </summary>
    Vector3? Position { get; }
    bool IsVisible { get; }
    ModelVisual3D Visual { get; }
    /// <summary>
    /// A null entry in the dictionary means that joint has no position for this frame.
    /// </summary>
    void ApplyTransforms(Dictionary<Halpe26Keypoint, Vector3?> jointPositions);
    /// <summary>
    /// Scales the joint marker, for example to follow the size of the viewport.
    /// </summary>
    void UpdateVisualScale(float visualScale);

    /// <summary>
    ///     Unregisters a mouse right click event handler from a joint visual
    /// </summary>
    void DetachMouseDownListener(Action<Halpe26Keypoint> onMouseDown);

    /// <summary>
    ///     Registers a mouse right click event handler to a joint visual
    /// </summary>
    void AttachMouseDownListener(Action<Halpe26Keypoint> onMouseDown);
}
