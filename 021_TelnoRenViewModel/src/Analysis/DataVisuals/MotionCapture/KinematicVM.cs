/*
 * Holds one pose frame as joint view models keyed by keypoint, plus the image size, its
 * height-to-width aspect ratio and a visual scale. The full constructor derives the scale from
 * shoulder distance, then creates one JointVM for every key in the position map, including keys
 * whose position is null, and passes each the same map and scale.
 */
using System;
using System.Collections.Generic;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using ReactiveUI.Fody.Helpers;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture
{

    public sealed class KinematicVM : IKinematicVM
    {

        public float AspectRatio { get; set; }

        public Dictionary<Halpe26Keypoint, IJointVM> Joints { get; } = new();

        private readonly CameraAngleEnum _cameraAngle;

        public Size ImageSize { get; set; } = new Size(720, 540);

        public float VisualScale { get; private set; } = 0.75f;

        public event Action? JointsChanged;

        /// <summary>
        /// The Reactive attribute has Fody generate property change notification for this property.
        /// </summary>
        [Reactive] public bool IsValid { get; set; }

        // Smoothed visual scale to avoid abrupt joint size changes between frames
        private float _smoothedVisualScale = 0.75f;

        public KinematicVM(CameraAngleEnum cameraAngle)
        {
            _cameraAngle = cameraAngle;
        }

        public KinematicVM(
            Dictionary<Halpe26Keypoint, Vector3?> jointPositions,
            Size imageSize,
            CameraAngleEnum cameraAngle)
        {
            ImageSize = imageSize;
            // For example, 720 by 540 gives 0.75; a zero width yields 1 instead of dividing by
            // zero.
            AspectRatio = imageSize.Width != 0 ? (float)imageSize.Height / imageSize.Width : 1f;

            _cameraAngle = cameraAngle;

            // The scale is computed before the joints are built because each JointVM receives it.
            VisualScale = ComputeVisualScale(jointPositions);

            foreach (var joint in jointPositions.Keys)
            {
                Joints[joint] = new JointVM(joint, jointPositions, VisualScale, _cameraAngle);
            }
        }

        private float ComputeVisualScale(Dictionary<Halpe26Keypoint, Vector3?> jointPositions)
        {
            // If either shoulder is missing or null, the current smoothed value is returned
            // unchanged.
            if (jointPositions.TryGetValue(Halpe26Keypoint.LeftShoulder, out var ls) &&
                ls.HasValue &&
                jointPositions.TryGetValue(Halpe26Keypoint.RightShoulder, out var rs) &&
                rs.HasValue)
            {
                // Only X and Y are used, so depth does not affect the scale.
                double dx = rs.Value.X - ls.Value.X;
                double dy = rs.Value.Y - ls.Value.Y;

                // Typical adult shoulder width ~0.36m -> 0.75 baseline
                var rawScale = (float)(Math.Sqrt(dx * dx + dy * dy) / 0.36 * 0.75);

                if (!float.IsFinite(rawScale))
                    return _smoothedVisualScale;

                var clampedScale = Math.Clamp(rawScale, 0.3f, 2.0f);

                // 15% per-frame smoothing
                float delta = clampedScale - _smoothedVisualScale;
                // Moves 15% toward the target, for example 0.75 toward 1.5 gives 0.8625; a new
                // instance starts at 0.75, so the constructor gets just that one step, and gaps
                // under 0.001 snap to the target.
                if (Math.Abs(delta) < 0.001f)
                    _smoothedVisualScale = clampedScale;
                else
                    _smoothedVisualScale += 0.15f * delta;
            }

            return _smoothedVisualScale;
        }

        private float CalculateAspectRatio(Size imageSize)
        {
            // Uses the same formula as the constructor's inline aspect ratio.
            return imageSize.Width == 0 ? 1 : ((float)imageSize.Height) / imageSize.Width;
        }
    }


}
