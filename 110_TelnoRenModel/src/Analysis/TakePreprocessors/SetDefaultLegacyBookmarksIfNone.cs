using System;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using static TelnoRen.Model.Interfaces.Analysis.Bookmarks.BookmarkPresets.Golf;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Wrappers;

namespace TelnoRen.Model.Analysis.TakePreprocessors;

public sealed class SetDefaultLegacyBookmarksIfNone: ITakePreprocessor
{
    public void Process(ITakeWithData take)
    {
        // Existing bookmarks are never changed. Defaults are added only to a take that has none.
        if (take.Entity.Bookmarks.Count > 0)
        {
            return;
        }

        // Fixed default times: takeaway at 2000 ms, top at 2330 ms and impact at 3000 ms. The 3000
        // ms impact matches the fallback reference used by force plate sync.
        var startOfTakeAwayTime = TimeSpan.FromMilliseconds(2000);
        var topOfSwingTime = TimeSpan.FromMilliseconds(2330);
        var impactTime = TimeSpan.FromMilliseconds(3000);

        // The defaults are locked, and all three share display index 0.
        take.Entity.Bookmarks.Add(GolfSwing3PointsPreset.StartOfTakeAway.Create(startOfTakeAwayTime, isLocked: true, displayIndex: 0));
        take.Entity.Bookmarks.Add(GolfSwing3PointsPreset.TopOfSwing.Create(topOfSwingTime, isLocked: true, displayIndex: 0));
        take.Entity.Bookmarks.Add(GolfSwing3PointsPreset.Impact.Create(impactTime, isLocked: true, displayIndex: 0));
    }
}
