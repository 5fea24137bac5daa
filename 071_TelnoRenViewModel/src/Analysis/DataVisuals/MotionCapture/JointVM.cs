/*
 * Wraps one Halpe26 keypoint as a 3D scene element. The constructor reads the joint's position
 * from the shared position dictionary, hangs a translate transform on the root visual, and then
 * builds the joint and bone child visuals through InitVisuals. Later calls rescale those children
 * relative to the first recorded scale, add or remove them from the root to show or hide them, and
 * pass mouse-down events from the joint visual to outside listeners.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;

// This represents the skeleton joints visualized within the model visual
public sealed partial class JointVM : IJointVM
{
    private readonly CameraAngleEnum _cameraAngle;
    private SkeletonBoneVisual3D _boneVisual;
    private SkeletonJointVisual3D _jointVisual;
    private bool _isVisible = true;

    private ScaleTransform3D _jointScaleTransform;
    private float _visualScale;
    private float _initialVisualScale = 0.0f;
    private readonly TranslateTransform3D _transform;

    public ModelVisual3D Visual { get; } = new SkeletonVisual3D();

    public JointVM(Halpe26Keypoint joint, Dictionary<Halpe26Keypoint, Vector3?> jointPositions, float visualScale, CameraAngleEnum cameraAngle)
    {
        _visualScale = visualScale;
        _transform = new TranslateTransform3D();
        Visual.Transform = _transform;
        Joint = joint;
        // The indexer throws if the joint has no entry. A null value is allowed and makes
        // IsVisible false.
        Position = jointPositions[joint];
        _cameraAngle = cameraAngle;

        // Runs last, so Joint, Position, the camera angle and the visual scale are already set
        // when the child visuals are built.
        InitVisuals(jointPositions);
    }

    public Halpe26Keypoint Joint { get; }

    public Vector3? Position { get; private set; }

    public bool IsVisible => Position.HasValue;

    public void UpdateVisualScale(float visualScale)
    {
        // Changes smaller than 0.001 are ignored, so neither the joint transform nor the bone
        // visual is touched.
        if (Math.Abs(_visualScale - visualScale) < 0.001f) return;
        _visualScale = visualScale;
        // Skipped until an initial scale above zero is recorded. For example, an initial scale of
        // 0.5 and a new scale of 0.75 give a factor of 1.5 on every axis.
        if (_jointScaleTransform != null && _initialVisualScale > 0.0f)
        {
            // Scale relative to the initial scale (where scale factor was 1.0)
            var scaleFactor = visualScale / _initialVisualScale;
            _jointScaleTransform.ScaleX = scaleFactor;
            _jointScaleTransform.ScaleY = scaleFactor;
            _jointScaleTransform.ScaleZ = scaleFactor;
        }
        // The bone visual receives the absolute scale, not the ratio used for the joint transform.
        _boneVisual?.UpdateVisualScale(visualScale);
    }

    private void UpdateVisibility(bool isVisible)
    {
        // Returning early on an unchanged flag keeps the joint visual's add and remove calls
        // paired with _isVisible.
        if (_isVisible == isVisible) return;
        _isVisible = isVisible;
        // Update the visibility of the joint visual
        if (_jointVisual != null)
        {
            if (!isVisible)
                Visual.Children.Remove(_jointVisual);
            else
                Visual.Children.Add(_jointVisual);
        }

        // Update the visibility of the bone visual
        if (_boneVisual == null) return;
        // Unlike the joint visual, the bone is checked with Contains, so its add or remove is
        // skipped when the tree already matches.
        var contains = Visual.Children.Contains(_boneVisual);
        if (isVisible)
        {
            if (!contains)
                Visual.Children.Add(_boneVisual);
        }
        else
        {
            if (contains)
                Visual.Children.Remove(_boneVisual);
        }
    }

    public void AttachMouseDownListener(Action<Halpe26Keypoint> onMouseDown)
    {
        // If the joint visual does not exist, the listener is not stored and never fires.
        if (_jointVisual != null) _jointVisual.MouseDownTriggered += onMouseDown;
    }

    public void DetachMouseDownListener(Action<Halpe26Keypoint> onMouseDown)
    {
        if (_jointVisual != null) _jointVisual.MouseDownTriggered -= onMouseDown;
    }
}
