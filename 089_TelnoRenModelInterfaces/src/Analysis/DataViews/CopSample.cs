using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace TelnoRen.Model.Interfaces.Analysis.DataViews;
/// <summary>
/// A sample that shows the Cop in space.
/// </summary>
public sealed record CopSample(
    Length2d? Cop,
    IStanceSample? Stance,
    TimeSpan Time
    ) : ITimeSample<CopSample>
{
    /// <summary>
    /// Returns a copy that differs only in Time; Cop and Stance are carried over unchanged.
    /// </summary>
    public CopSample WithTime(TimeSpan t) => this with { Time = t };
}
