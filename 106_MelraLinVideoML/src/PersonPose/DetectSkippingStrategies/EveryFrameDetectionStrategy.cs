using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Pose;
using GraphicsRectangleF = System.Drawing.RectangleF;
namespace MelraLin.Video.ML.PersonPose.DetectSkippingStrategies;

public sealed class EveryFrameDetectionStrategy : IDetectionSkippingStrategy
{
    public bool ShouldPerformFullDetection(TimeSpan currentTime, PoseDetectionResult lastPose, GraphicsRectangleF lastBbox) => true;

    public GraphicsRectangleF UpdateBoundingBox(PoseDetectionResult pose, GraphicsRectangleF lastBbox, GraphicsRectangleF validBounds) => lastBbox;
}
