/*
 * Picks the time window a graph is trimmed to, using a take's bookmarks and its activity. Low bar
 * and jump-drop windows are built around the first and last bookmark times with fixed margins.
 * Every other activity uses the bookmark list's visible data range. Null or empty bookmarks, a
 * missing activity, or an unset visible range give TimeInterval.Zero.
 */
using System;
using System.Linq;
using DynamicData.Kernel;
using MelraLin.DomainModel.Core;
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;

namespace TelnoRen.Model.Analysis.Utils;

public static class GraphTrimmerHelper
{
    public static TimeInterval GetTrimmingTimeInterval(BookmarkList? bookmarks, Optional<ActivityEnum> activity)
    {
        TimeSpan? first = bookmarks?.FirstOrDefault()?.Time;
        TimeSpan? last = bookmarks?.LastOrDefault()?.Time;
        // Null bookmarks or an empty list leave first or last null, so this test covers both
        // cases.
        if (first is not { } firstTime || last is not { } lastTime || !activity.HasValue)
        {
            return TimeInterval.Zero;
        }

        switch (activity.Value)
        {
            case ActivityEnum.LowBar:
                return new TimeInterval(firstTime, lastTime + 200.ms());
            case ActivityEnum.JumpDrop:
                // For example, bookmarks at 2 s and 5 s give a window from 1.5 s to 6 s.
                return new TimeInterval(firstTime - TimeSpan.FromSeconds(0.5), lastTime + TimeSpan.FromSeconds(1.0));
            case ActivityEnum.Throw1:
            case ActivityEnum.Throw2:
            case ActivityEnum.Throw3:
            case ActivityEnum.Birdwatching_Throw1:
            case ActivityEnum.Birdwatching_Throw2:
            case ActivityEnum.Birdwatching_Throw3:
            default:
                if (bookmarks?.VisibleDataStart is null || bookmarks?.VisibleDataEnd is null)
                {
                    return TimeInterval.Zero;
                }

                // Throws and all other activities use the bookmarked visible range rather than the
                // bookmark times, and fall back to Zero when either end is unset.
                return new TimeInterval(bookmarks.Value.VisibleDataStart.Value, bookmarks.Value.VisibleDataEnd.Value);
        }
    }
}
