using System.Drawing;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Pose;
using MelraLin.Video.ML.Extensions;
using MelraLin.Video.ML.Pose;
using GraphicsRectangleF = System.Drawing.RectangleF;
namespace MelraLin.Video.ML.PersonPose.DetectSkippingStrategies;

public sealed class DynamicSkippingDetectionStrategy : IDetectionSkippingStrategy
{
    private readonly float _confidenceThreshold;

    public DynamicSkippingDetectionStrategy(float confidenceThreshold)
    {
        _confidenceThreshold = confidenceThreshold;
    }

    public bool ShouldPerformFullDetection(TimeSpan currentTime, PoseDetectionResult lastPose, GraphicsRectangleF lastBbox)
    {
        // Calculate actual content of the detected pose
        float? minX = null, minY = null, maxX = null, maxY = null;
        var validPointsCount = 0;

        for (var i = 0; i < lastPose.Length; i++)
        {
            if (lastPose.Scores[i] >= _confidenceThreshold)
            {
                var kp = lastPose.KeyPoints[i];
                minX = minX.HasValue ? Math.Min(minX.Value, kp.X) : kp.X;
                minY = minY.HasValue ? Math.Min(minY.Value, kp.Y) : kp.Y;
                maxX = maxX.HasValue ? Math.Max(maxX.Value, kp.X) : kp.X;
                maxY = maxY.HasValue ? Math.Max(maxY.Value, kp.Y) : kp.Y;
                validPointsCount++;
            }
        }

        if (validPointsCount == 0) return true; // No reliable points, perform full detection

        var contentBbox = GraphicsRectangleF.FromLTRB(minX!.Value, minY!.Value, maxX!.Value, maxY!.Value);
        var paddedContentBbox = PoseHelpers.PadRectangle(contentBbox, (float)contentBbox.Size.AspectRatio(), PoseDetectorService.PaddingRatio);

        for (var i = 0; i < lastPose.Length; i++)
        {
            // Only check unreliable points
            if (lastPose.Scores[i] >= _confidenceThreshold) continue;

            // Perform full detection if the keypoint is not in the padded content bbox
            var pt = lastPose.KeyPoints[i];
            if (!PoseHelpers.IsPointInsideBbox(pt, paddedContentBbox))
            {
                return true;
            }
        }

        return false;
    }

    public GraphicsRectangleF UpdateBoundingBox(PoseDetectionResult pose, GraphicsRectangleF lastBbox, GraphicsRectangleF validBounds)
    {
        var minX = pose.KeyPoints.Min(p => p.X);
        var minY = pose.KeyPoints.Min(p => p.Y);
        var maxX = pose.KeyPoints.Max(p => p.X);
        var maxY = pose.KeyPoints.Max(p => p.Y);
        
        // Clamp to valid bounds
        float left = Math.Max(validBounds.Left, minX);
        float top = Math.Max(validBounds.Top, minY);
        float right = Math.Min(validBounds.Right, maxX);
        float bottom = Math.Min(validBounds.Bottom, maxY);
        
        return GraphicsRectangleF.FromLTRB(left, top, right, bottom);
    }
}
