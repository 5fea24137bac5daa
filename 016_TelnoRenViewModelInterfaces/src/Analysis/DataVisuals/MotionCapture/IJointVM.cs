using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.Utils.Types;
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture
{
    #region IJointViewModel

    /// <summary>
    /// Visual for one Halpe26 joint.
    /// </summary>
    public interface IJointVM
    {
        public Halpe26Keypoint Joint { get; }
        /// <summary>
        /// Null when the joint was not found in the frame.
        /// </summary>
        public Vector3? Position { get; }
        public bool IsVisible { get; }

        public ModelVisual3D Visual { get; }

        /// <summary>
        /// Positions missing from the dictionary, or null, leave the joint without a position.
        /// </summary>
        void ApplyTransforms(Dictionary<Halpe26Keypoint, Vector3?> jointPositions);

        /// <summary>
        /// Resizes the joint visual to match the skeleton scale.
        /// </summary>
        void UpdateVisualScale(float visualScale);

        /// <summary>
        /// Remove a previously attached handler, this is useful when you want to reconstruct a mouse down event
        /// the detach is done before the next load of the pose data.
        /// </summary>
        /// <param name="onMouseDown">The event handler we want to detach.</param>
        void DetachMouseDownListener(Action<Halpe26Keypoint> onMouseDown);
 
        /// <summary>
        /// Attaches a mouse down event handler to a 3D joint visual.
        /// This approach is the fastest way I found maintaining the association to its corresponding
        /// dataset.
        /// </summary>
        /// <param name="onMouseDown">Handler for the mouse down event with the selected joint.</param>
        void AttachMouseDownListener(Action<Halpe26Keypoint> onMouseDown);
    }
    #endregion
}
