/*
 * Decides, from the current time, last pose and last box, whether full detection runs. It also
 * derives an updated box from a pose, the last box and the valid bounds.
 */
using System.Drawing;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Pose;

namespace MelraLin.Video.ML.PersonPose;

public interface IDetectionSkippingStrategy
{
    bool ShouldPerformFullDetection(TimeSpan currentTime, PoseDetectionResult? lastPose, RectangleF lastBbox);
    RectangleF UpdateBoundingBox(PoseDetectionResult? pose, RectangleF lastBbox, RectangleF validBounds);
}
