/*
 * Read-only Cop points for the center and each foot, each nullable so it can be absent, plus the
 * area rectangle, an outside-path flag and the foot labels.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;

using TelnoRen.Utilities.Geometry;

namespace TelnoRen.ViewModel.Interfaces.DataBoxes;

public interface ICopPerFootData
{
    Length2d? CenterCop { get; }
    Length2d? LeftFootCop { get; }
    Length2d? RightFootCop { get; }
    RectWithUnits AreaRect { get; }
    bool IsOutSideVisibleCopPath { get; }

    string LeftFootLabel { get; }
    string RightFootLabel { get; }
}
