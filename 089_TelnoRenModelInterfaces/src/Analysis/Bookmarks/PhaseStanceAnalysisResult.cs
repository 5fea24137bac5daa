/*
 * Finds which bookmarked phase a moment in time falls in and pairs that bookmark with the stance
 * sample stored under its TypeID. GetPhaseStanceForTime rules out an empty list and times before
 * the first bookmark, then uses LastIndexBy to pick the last bookmark whose Time is at or before
 * the given time. It then passes that index to GetPhaseStanceForPhase.
 */
using System.Collections.ObjectModel;

using MelraLin.VelsaNo.DomainModel.Analysis.FootPrints;
using MelraLin.VelsaNo.DomainModel.Analysis.KeyMetrics;
using MelraLin.Utils.Extensions;

namespace TelnoRen.Model.Interfaces.Analysis.Bookmarks;

public sealed class PhaseStanceAnalysisResult : IPhaseStanceAnalysisResult
{
    private readonly BookmarkList _bookmarkList;
    /// <summary>
    /// Keyed by bookmark TypeID, not by position, so bookmarks of the same type share one stance.
    /// </summary>
    private readonly ReadOnlyDictionary<Guid, IStanceSample> _bookmarkToStance;

    public PhaseStanceAnalysisResult(BookmarkList bookmarkList, ReadOnlyDictionary<Guid, IStanceSample> bookmarkToStance)
    {
        _bookmarkList = bookmarkList;
        _bookmarkToStance = bookmarkToStance;
    }

    public PhaseStance? GetPhaseStanceForTime(TimeSpan time)
    {
        if (_bookmarkList.Count == 0)
        {
            return null;
        }

        if (time < _bookmarkList[0].Time)
        {
            return null;
        }

        var phaseIndex = _bookmarkList.LastIndexBy(v => time >= v.Time);

        if (phaseIndex < 0)
        {
            return null;
        }

        return GetPhaseStanceForPhase(phaseIndex);
    }

    public PhaseStance? GetPhaseStanceForPhase(int phaseIndex)
    {
        var bookmark = _bookmarkList[phaseIndex];

        // A TypeID with no entry still produces a PhaseStance, carrying the default (null) stance.
        var stance = _bookmarkToStance.GetValueOrDefault(bookmark.TypeID);

        return new PhaseStance(bookmark, stance);
    }
}
