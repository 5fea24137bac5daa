using System.Collections.Generic;
using System.Windows.Media.Media3D;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.Utils.Types;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;

// Builds the joint and bone visuals and moves them to the joint positions of each frame.
public sealed partial class JointVM
{
    private void InitVisuals(Dictionary<Halpe26Keypoint, Vector3?> jointPositions)
    {
        // The joint marker is built at the current scale, which becomes the reference (factor 1.0)
        // for UpdateVisualScale.
        _initialVisualScale = _visualScale;
        _jointScaleTransform = new ScaleTransform3D(1, 1, 1);
        _jointVisual = new SkeletonJointVisual3D(Joint, _visualScale) { Transform = _jointScaleTransform };
        Visual.Children.Add(_jointVisual);

        // The bone runs from this joint to the joint SkeletonUtil.JointConnections links it to; the
        // root (linked to None) has no bone.
        if (SkeletonUtil.JointConnections.TryGetValue(Joint, out var connected) && connected != Halpe26Keypoint.None)
        {
            _boneVisual = new SkeletonBoneVisual3D(connected, Joint, _visualScale);
            Visual.Children.Add(_boneVisual);
        }

        ApplyTransforms(jointPositions);
    }

    public void ApplyTransforms(Dictionary<Halpe26Keypoint, Vector3?> jointPositions)
    {
        // A joint missing from the dictionary is treated like one without a position: hidden.
        Position = jointPositions.TryGetValue(Joint, out var position) ? position : null;
        UpdateVisibility(Position.HasValue);
        if (!Position.HasValue)
            return;

        var p = Position.Value;
        _transform.OffsetX = p.X;
        _transform.OffsetY = p.Y;
        _transform.OffsetZ = p.Z;

        if (_boneVisual == null)
            return;

        // The bone lives in the joint's translated space, so it starts at the origin and ends at
        // the connected joint's offset. It is hidden while the connected joint has no position.
        if (jointPositions.TryGetValue(_boneVisual.Parent, out var connectedPosition) && connectedPosition.HasValue)
        {
            var c = connectedPosition.Value;
            _boneVisual.SetPositions(new Point3D(0, 0, 0), new Point3D(c.X - p.X, c.Y - p.Y, c.Z - p.Z));
            if (!Visual.Children.Contains(_boneVisual))
                Visual.Children.Add(_boneVisual);
        }
        else
        {
            Visual.Children.Remove(_boneVisual);
        }
    }
}
