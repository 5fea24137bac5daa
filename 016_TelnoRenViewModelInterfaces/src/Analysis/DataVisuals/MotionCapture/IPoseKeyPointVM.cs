using System.Windows;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture
{
    /// <summary>
    /// Represents a VM of a pose key point in a 2D space, such as an image or canvas.
    /// </summary>
    public interface IPoseKeyPointVM
    {
        /// <summary>
        /// Represents the name identifier of the 2D pose key point. This is the kind of key point name based on the method in the keypoint.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Represents a 2D point in space with X and Y coordinates, for instance in an image of canvas.
        /// </summary>
        Point Point { get; }

        /// <summary>
        /// Represents the reliability or accuracy score assigned to the pose key point detection.
        /// Score 1 is the best score, the point is the part of the bounding.
        /// Score 0 is the lowest score, the point is not part of the bound, but part of the keypoints.
        /// Higher values indicate a higher confidence in the detected position of the key point.
        /// </summary>
        float Score { get; }
    }
}
