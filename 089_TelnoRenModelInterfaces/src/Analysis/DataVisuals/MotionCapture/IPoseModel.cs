/*
 * Pose lookups against recorded PositionData at a TimeLineState. It returns one pose, the
 * positions for one joint, or a bounding box aggregated over an optional time range.
 */
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.TimeLine;
using TelnoRen.Model.Interfaces.Types;

namespace TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;

public interface IPoseModel
{
    PoseData RetrievePose(TimeLineState timeLineState, PositionData positionData, bool isEnabled);
    IReadOnlyList<Position?> RetrievePoses(TimeLineState timeLineState, PositionData positionData, Halpe26Keypoint joint);

    /// <summary>
    /// padding defaults to 0.1f. Both time bounds are nullable, and the nullable return leaves room
    /// for no box.
    /// </summary>
    FloatRect? GetAggregatedBoundingBox(PositionData positionData, TimeSpan? startTime, TimeSpan? endTime, float padding = 0.1f);
}
