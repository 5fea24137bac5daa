/*
 * Maps phase bookmarks to stance samples by bookmark type ID and answers lookups by phase index or
 * by time. A time lookup picks the bookmark phase that contains the time, then resolves it the
 * same way an index lookup does.
 */
using System.Collections.ObjectModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;

namespace TelnoRen.Model.Interfaces.Analysis.Stance;

public sealed class PhaseStanceAnalysisResult : IPhaseStanceAnalysisResult
{
    private readonly BookmarkList _bookmarkList;

    public PhaseStanceAnalysisResult(
        BookmarkList bookmarkList,
        ReadOnlyDictionary<Guid, IStanceSample> bookmarkToStance)
    {
        _bookmarkList = bookmarkList;
        BookmarkToStance = bookmarkToStance;
    }

    public IReadOnlyDictionary<Guid, IStanceSample> BookmarkToStance { get; }

    public PhaseStance? GetPhaseStanceForTime(TimeSpan time)
    {
        if (_bookmarkList.Count == 0)
        {
            return null;
        }

        // A time before the first bookmark falls back to the first phase instead of returning
        // null.
        if (time < _bookmarkList[0].Time)
        {
            return GetPhaseStanceForPhase(0);
        }

        // idx,v   t   res
        // 0: 0.5   0.6 true
        // 1: 1.0   0.6 // stop
        var index = _bookmarkList.LastIndexBy(v => time >= v.Time);
        // A negative index means that no bookmark time lies at or before the requested time.
        if (index < 0)
        {
            return null;
        }

        return GetPhaseStanceForPhase(index);
    }

    public PhaseStance? GetPhaseStanceForPhase(int phaseIndex)
    {
        var phase = _bookmarkList[phaseIndex];
        // The lookup uses the bookmark's TypeID, and a missing entry yields a result whose Stance
        // is null rather than an exception.
        var stanceSample = BookmarkToStance.GetValueOrDefault(phase.TypeID);

        return new PhaseStance(phase, stanceSample);
    }
}
