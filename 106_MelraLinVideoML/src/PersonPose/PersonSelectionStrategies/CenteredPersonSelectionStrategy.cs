using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Person;
using PointF = System.Drawing.PointF;
using MelraLin.Utils.Types;

namespace MelraLin.Video.ML.PersonPose.PersonSelectionStrategies;

public sealed class CenteredPersonSelectionStrategy : IPersonSelectionStrategy
{
    public IReadOnlyList<PersonDetectionResult> SelectBoundingBoxes(IReadOnlyList<PersonDetectionResult> detections, Size frameSize)
    {
        if (detections.Count == 0) return detections;

        var imageCenter = new PointF(frameSize.Width / 2f, frameSize.Height / 2f);
        var bbox = detections.OrderBy(d => DistanceToCenter(d, imageCenter)).First();

        return [bbox];
    }

    private static float DistanceToCenter(PersonDetectionResult detection, PointF center)
    {
        var bboxCenter = new PointF(
            (detection.X1 + detection.X2) / 2f,
            (detection.Y1 + detection.Y2) / 2f);

        var dx = bboxCenter.X - center.X;
        var dy = bboxCenter.Y - center.Y;
        return (float)Math.Sqrt(dx * dx + dy * dy);
    }
}
