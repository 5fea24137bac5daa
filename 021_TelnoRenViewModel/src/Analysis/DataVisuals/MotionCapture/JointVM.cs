/*
 * Represents one pose keypoint as a WPF 3D container visual, positioned by its translate
 * transform, that holds joint and bone child visuals. After construction, callers rescale those
 * children relative to the initial scale, show or hide them by adding or removing them from the
 * container, and receive mouse clicks on the joint visual.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture
{
    public sealed partial class JointVM : IJointVM
    {

        private readonly CameraAngleEnum _cameraAngle;
        private float _visualScale;
        private float _initialVisualScale;
        public ModelVisual3D Visual { get; } = new SkeletonVisual3D();

        private SkeletonBoneVisual3D? _boneVisual;
        private SkeletonJointVisual3D? _jointVisual;


        private ScaleTransform3D? _jointScaleTransform;

        private readonly TranslateTransform3D _transform;

        /// <summary>
        /// Throws KeyNotFoundException if joint is not a key of jointPositions; the scale,
        /// transform, keypoint, position and camera angle are all set before InitVisuals runs.
        /// </summary>
        public JointVM(Halpe26Keypoint joint, Dictionary<Halpe26Keypoint, Vector3?> jointPositions, float visualScale, CameraAngleEnum cameraAngle)
        {
            _visualScale = visualScale;

            _transform = new TranslateTransform3D();
            Visual.Transform = _transform;

            Joint = joint;
            Position = jointPositions[joint];

            _cameraAngle = cameraAngle;

            InitVisuals(jointPositions);
        }

        public Halpe26Keypoint Joint { get; }

        public Vector3? Position { get; private set; }

        private bool _isVisible = true;

        /// <summary>
        /// Derived from Position on every read, so a keypoint with a null position reports not
        /// visible; it does not read the _isVisible field.
        /// </summary>
        public bool IsVisible => Position.HasValue;

        public void UpdateVisualScale(float visualScale)
        {
            // Changes smaller than 0.001 are ignored, so near-equal repeated scales cause no
            // transform updates.
            if (Math.Abs(_visualScale - visualScale) < 0.001f) return;

            _visualScale = visualScale;

            // Scale the joint visual (uniform scaling)
            if (_jointScaleTransform != null && _initialVisualScale > 0)
            {
                // The factor is relative to the initial scale, for example initial 0.75 and new
                // 1.5 give 2 on every axis; the guard above avoids dividing by zero.
                var scaleFactor = visualScale / _initialVisualScale;
                _jointScaleTransform.ScaleX = scaleFactor;
                _jointScaleTransform.ScaleY = scaleFactor;
                _jointScaleTransform.ScaleZ = scaleFactor;
            }

            // Scale the bone visual
            _boneVisual?.UpdateVisualScale(visualScale);
        }

        private void UpdateVisibility(bool isVisible)
        {
            // _isVisible starts true, so a first call with true does nothing; this guard also
            // stops the joint visual being added twice, since that branch does not check Children.
            if (_isVisible == isVisible)
                return;

            _isVisible = isVisible;

            if (_jointVisual != null)
            {
                if (!isVisible)
                {
                    Visual.Children.Remove(_jointVisual);
                }
                else
                {
                    Visual.Children.Add(_jointVisual);
                }
            }

            if (_boneVisual != null)
            {
                bool contains = Visual.Children.Contains(_boneVisual);
                if (isVisible)
                {
                    if (!contains) Visual.Children.Add(_boneVisual);
                }
                else
                {
                    if (contains) Visual.Children.Remove(_boneVisual);
                }
            }
        }

        /// <summary>
        /// Does nothing when there is no joint visual; to unsubscribe, pass the same delegate
        /// instance to DetachMouseDownListener.
        /// </summary>
        public void AttachMouseDownListener(Action<Halpe26Keypoint> onMouseDown)
        {
            if (_jointVisual != null)
            {
                _jointVisual.MouseDownTriggered += onMouseDown;
            }
        }

        public void DetachMouseDownListener(Action<Halpe26Keypoint> onMouseDown)
        {
            if (_jointVisual != null)
            {
                _jointVisual.MouseDownTriggered -= onMouseDown;
            }
        }
    }
}
