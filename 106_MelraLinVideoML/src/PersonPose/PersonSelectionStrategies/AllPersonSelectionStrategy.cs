using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Person;
using MelraLin.Utils.Types;

namespace MelraLin.Video.ML.PersonPose.PersonSelectionStrategies;

public sealed class AllPersonSelectionStrategy : IPersonSelectionStrategy
{
    public IReadOnlyList<PersonDetectionResult> SelectBoundingBoxes(IReadOnlyList<PersonDetectionResult> detections, Size frameSize)
    {
        return detections;
    }
}
