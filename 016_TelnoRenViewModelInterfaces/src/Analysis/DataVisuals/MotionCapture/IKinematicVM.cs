using MelraLin.Utils.Types;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using System;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture
{
    /// <summary>
    /// An interface representing the kinematic data visualization used in motion capture.
    /// Provides functionality to manage and visualize 3D skeleton joint positions and their corresponding visuals.
    /// </summary>
    public interface IKinematicVM
    {
        /// <summary>
        /// Represents the collection of joint positions associated with an image.
        /// Maps each joint to its 3D coordinates in pixel space.
        /// </summary>
        public System.Collections.Generic.Dictionary<Halpe26Keypoint, IJointVM> Joints { get; }
        /// <summary>
        /// False when the pose data is not usable for display.
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// Positions are mapped using the given image size, so pass the size of the frame the
        /// joints came from.
        /// </summary>
        void ApplyTransforms(System.Collections.Generic.Dictionary<Halpe26Keypoint, Vector3?> jointPositions, Size imageSize);
        public Size ImageSize { get; set; } 
        public float AspectRatio { get; set; }

        /// <summary>
        /// Derived from the image size, so it has no setter.
        /// </summary>
        public float VisualScale { get; }

        /// <summary>
        /// Raised after the joints are updated so that the visuals can rebuild.
        /// </summary>
        public event System.Action JointsChanged;
    }
}
