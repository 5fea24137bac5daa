/*
 * Gives a take that has no bookmarks the three golf swing preset bookmarks at fixed times. The
 * 3000 ms impact time equals the fallback reference that the force plate sync uses when no Impact
 * bookmark exists.
 */
using System;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using static TelnoRen.Model.Interfaces.Analysis.Bookmarks.BookmarkPresets.Golf;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Wrappers;
using Bookmark = MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks.Bookmark;

namespace TelnoRen.Model.Analysis.TakePreprocessors;

public sealed class SetDefaultLegacyBookmarksIfNone: ITakePreprocessor
{
    public void Process(ITakeWithData take)
    {
        // Any existing bookmark, even a single one, leaves the list untouched, so defaults are
        // never mixed with user bookmarks.
        if (take.Entity.Bookmarks.Count > 0)
        {
            return;
        }

        var startOfTakeAwayTime = TimeSpan.FromMilliseconds(2000);
        var topOfSwingTime = TimeSpan.FromMilliseconds(2330);
        var impactTime = TimeSpan.FromMilliseconds(3000);

        // The defaults are locked (IsDefault: not editable or removable by the user).
        take.Entity.Bookmarks.Add(ToLockedEntity(GolfSwing3PointsPreset.StartOfTakeAway, startOfTakeAwayTime));
        take.Entity.Bookmarks.Add(ToLockedEntity(GolfSwing3PointsPreset.TopOfSwing, topOfSwingTime));
        take.Entity.Bookmarks.Add(ToLockedEntity(GolfSwing3PointsPreset.Impact, impactTime));
    }

    /// <summary>
    /// Name and TypeID come from the preset, and the time comes from the caller.
    /// </summary>
    private static Bookmark ToLockedEntity(BookmarkInfo info, TimeSpan time) =>
        new() { Name = info.Name, TypeID = info.TypeID, Time = time, IsDefault = true };
}
