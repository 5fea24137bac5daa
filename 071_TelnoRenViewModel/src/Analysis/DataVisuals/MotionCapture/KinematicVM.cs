/*
 * Keeps one joint view model per keypoint of a pose and refreshes them each frame through
 * ApplyTransforms. On the first call, or after IsValid is cleared, it rebuilds every joint and
 * raises JointsChanged; otherwise it updates the existing joints in place. Each call also
 * recomputes the aspect ratio and a visual scale derived from shoulder width. That scale is
 * smoothed in state kept across calls, so it drifts toward new values instead of jumping.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using System.Collections.Generic;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture
{

    public sealed class KinematicVM : IKinematicVM
    {
        private readonly CameraAngleEnum _cameraAngle;

        public float VisualScale { get; private set; } = 0.75f;
        /// <summary>
        /// Starts equal to VisualScale and is returned unchanged when a frame lacks either shoulder
        /// or gives a non-finite scale.
        /// </summary>
        private float _smoothedVisualScale = 0.75f;  // exponential moving average state

        // Dynamic
        public float AspectRatio { get; set; }
        public event System.Action JointsChanged;

        // Is Valid
        public bool IsValid { get; set; }

        // Joints dictionary
        public Dictionary<Halpe26Keypoint, IJointVM> Joints { get; } = new();

        // Dimensions
        public Size ImageSize { get; set; } = new(720, 540);

        /// <summary>
        /// Leaves Joints empty, so the first ApplyTransforms call takes the rebuild path.
        /// </summary>
        public KinematicVM(CameraAngleEnum cameraAngle)
        {
            _cameraAngle = cameraAngle;
        }

        /// <summary>
        /// IsValid stays false here, so the first ApplyTransforms call rebuilds these joints again
        /// and raises JointsChanged.
        /// </summary>
        public KinematicVM(Dictionary<Halpe26Keypoint, MelraLin.Utils.Types.Vector3?> jointPositions, Size imageSize, CameraAngleEnum cameraAngle)
        {
            ImageSize = imageSize;
            AspectRatio = CalculateAspectRatio(imageSize);
            _cameraAngle = cameraAngle;
            VisualScale = ComputeVisualScale(jointPositions);
            foreach (var kvp in jointPositions)
            {
                Joints[kvp.Key] = new JointVM(kvp.Key, jointPositions, VisualScale, _cameraAngle);
            }
        }

        public void ApplyTransforms(Dictionary<Halpe26Keypoint, MelraLin.Utils.Types.Vector3?> jointPositions, Size imageSize)
        {
            ImageSize = imageSize;
            AspectRatio = CalculateAspectRatio(imageSize);
            VisualScale = ComputeVisualScale(jointPositions);

            // After a reset (or before the first pose) the joints are rebuilt with fresh visuals,
            // since the old ones were taken out of the scene; listeners re-map them on JointsChanged.
            if (!IsValid || Joints.Count == 0)
            {
                Joints.Clear();
                foreach (var kvp in jointPositions)
                {
                    Joints[kvp.Key] = new JointVM(kvp.Key, jointPositions, VisualScale, _cameraAngle);
                }
                IsValid = true;
                JointsChanged?.Invoke();
                return;
            }

            // Only keypoints already in Joints are updated; keys that appear only in the new
            // positions are ignored until the next rebuild.
            foreach (var joint in Joints.Values)
            {
                joint.ApplyTransforms(jointPositions);
                joint.UpdateVisualScale(VisualScale);
            }
        }

        private float ComputeVisualScale(Dictionary<Halpe26Keypoint, MelraLin.Utils.Types.Vector3?> jointPositions)
        {
            if (jointPositions.TryGetValue(Halpe26Keypoint.RightShoulder, out var r_sh) && r_sh.HasValue &&
                jointPositions.TryGetValue(Halpe26Keypoint.LeftShoulder, out var l_sh) && l_sh.HasValue)
            {
                double dx = r_sh.Value.X - l_sh.Value.X;
                double dy = r_sh.Value.Y - l_sh.Value.Y;
                // A shoulder distance of 0.36 maps to 0.75, and 0.72 maps to 1.5.
                float rawScale = (float)(System.Math.Sqrt(dx * dx + dy * dy) / 0.36 * 0.75);

                if (!float.IsFinite(rawScale))
                    return _smoothedVisualScale;

                // A raw scale of 3.0 becomes 2.0, and 0.1 becomes 0.3.
                float clamped = System.Math.Clamp(rawScale, 0.3f, 2.0f);

                // Exponential moving average — snap directly on sub-0.001 changes
                float delta = clamped - _smoothedVisualScale;
                // With a smoothed value of 0.75 and a clamped value of 1.5, delta is 0.75, so the
                // new smoothed value is 0.8625.
                if (System.Math.Abs(delta) < 0.001f)
                    _smoothedVisualScale = clamped;
                else
                    _smoothedVisualScale += 0.15f * delta;
            }

            return _smoothedVisualScale;
        }

        private float CalculateAspectRatio(Size imageSize)
        {
            // Returns 1 for zero width instead of dividing by zero; a 720 by 540 image gives 0.75.
            if (imageSize.Width == 0)
                return 1.0f;

            return (float)imageSize.Height / (float)imageSize.Width;
        }
    }
}
