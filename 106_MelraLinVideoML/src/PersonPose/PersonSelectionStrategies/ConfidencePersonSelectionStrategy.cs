using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Person;
using MelraLin.Utils.Types;

namespace MelraLin.Video.ML.PersonPose.PersonSelectionStrategies;

public sealed class ConfidencePersonSelectionStrategy : IPersonSelectionStrategy
{
    public IReadOnlyList<PersonDetectionResult> SelectBoundingBoxes(IReadOnlyList<PersonDetectionResult> detections, Size frameSize)
    {
        if (detections.Count == 0) return detections;

        var bbox = detections.OrderByDescending(d => d.MaxScore).First();

        return [bbox];
    }
}
