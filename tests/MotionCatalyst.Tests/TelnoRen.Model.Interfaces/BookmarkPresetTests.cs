/*
 * Tests how BookmarkPresets maps sports and activities to shared preset instances, and how each
 * preset turns its trigger-relative bookmark offsets into default bookmarks. Unmapped values such
 * as Cycling and Swing get the generic three-point preset. The second class tests the time-ordered
 * BookmarkList: it refuses bookmarks that are out of order or null, and pads its visible range
 * around the bookmarks. It also covers the phase intervals GolfSwingPhases derives from that list,
 * including when only the impact bookmark is present.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using TelnoRen.Model.Interfaces.Analysis.Activities.GolfSwing;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks.Presets;
using Xunit;

namespace MotionCatalyst.Tests.ModelInterfaces;

/// <summary>
/// Which bookmark preset a sport or activity gets, and the default bookmarks a preset places.
/// </summary>
public class BookmarkPresetTests
{
    /// <summary>
    /// Cycling has no preset of its own here, so its row checks the generic fallback; the other
    /// rows pair each sport with its own static preset.
    /// </summary>
    public static TheoryData<SportEnum, BookmarksPreset> SportPresets => new()
    {
        { SportEnum.Golf, BookmarkPresets.Golf.GolfSwing3PointsPreset },
        { SportEnum.SkiJump, BookmarkPresets.SkiJump.SkiJump3PointsPreset },
        { SportEnum.BaseballOverhand, BookmarkPresets.Baseball.BaseballBatting3PointsPreset },
        { SportEnum.Softball, BookmarkPresets.Softball.SoftballBatting3PointsPreset },
        { SportEnum.Cycling, BookmarkPresets.Generic.Generic3PointsPreset },
    };

    [Theory]
    [MemberData(nameof(SportPresets))]
    public void PresetForSport_FallsBackToGeneric(SportEnum sport, BookmarksPreset expected)
    {
        // Assert.Same compares references, so the lookup must hand back the very static instance,
        // not an equal copy.
        Assert.Same(expected, BookmarkPresets.GetPresetForSport(sport));
    }

    /// <summary>
    /// Putting shares the golf swing preset, while DrillGolf gets the separate drill preset; Swing
    /// is the row that falls back to generic.
    /// </summary>
    public static TheoryData<ActivityEnum, BookmarksPreset> ActivityPresets => new()
    {
        { ActivityEnum.Putting, BookmarkPresets.Golf.GolfSwing3PointsPreset },
        { ActivityEnum.DrillGolf, BookmarkPresets.Golf.GolfDrillPreset },
        { ActivityEnum.BaseballPitching, BookmarkPresets.Baseball.BaseballPitching4PointsPreset },
        { ActivityEnum.SoftballPitching, BookmarkPresets.Softball.SoftballPitching3PointsPreset },
        { ActivityEnum.CounterMovementJump, BookmarkPresets.Fitness.CounterMovementJump },
        { ActivityEnum.UpperBody, BookmarkPresets.Fitness.UpperBodyPlank },
        { ActivityEnum.Swing, BookmarkPresets.Generic.Generic3PointsPreset },
    };

    [Theory]
    [MemberData(nameof(ActivityPresets))]
    public void PresetForActivity_FallsBackToGeneric(ActivityEnum activity, BookmarksPreset expected)
    {
        Assert.Same(expected, BookmarkPresets.GetPresetForActivity(activity));
    }

    [Fact]
    public void SoftballBatting_IsItsOwnInstanceOfTheBaseballBattingPreset()
    {
        // Softball batting is of the baseball batting preset type, yet the second assert requires
        // a separate object from the baseball one.
        Assert.IsType<BaseballBatting3PointsPreset>(BookmarkPresets.Softball.SoftballBatting3PointsPreset);
        Assert.NotSame(BookmarkPresets.Baseball.BaseballBatting3PointsPreset, BookmarkPresets.Softball.SoftballBatting3PointsPreset);
    }

    [Fact]
    public void GolfDrill_IsNotNamedAsTheDynamicBalancePreset()
    {
        // Only the names are compared; the drill preset and the dynamic balance preset must not
        // carry the same name.
        Assert.NotEqual(BookmarkPresets.Fitness.DynamicBalance.Name, BookmarkPresets.Golf.GolfDrillPreset.Name);
    }

    /// <summary>
    /// Every preset reachable through BookmarkPresets; the theory below runs the default-bookmark
    /// checks on each one.
    /// </summary>
    public static TheoryData<BookmarksPreset> AllPresets => new()
    {
        BookmarkPresets.Generic.Generic3PointsPreset,
        BookmarkPresets.Golf.GolfSwing3PointsPreset,
        BookmarkPresets.Golf.GolfDrillPreset,
        BookmarkPresets.SkiJump.SkiJump3PointsPreset,
        BookmarkPresets.Baseball.BaseballBatting3PointsPreset,
        BookmarkPresets.Baseball.BaseballPitching4PointsPreset,
        BookmarkPresets.Softball.SoftballPitching3PointsPreset,
        BookmarkPresets.Fitness.CounterMovementJump,
        BookmarkPresets.Fitness.SquatJump,
        BookmarkPresets.Fitness.IMTP,
        BookmarkPresets.Fitness.StaticBalance,
        BookmarkPresets.Fitness.DynamicBalance,
        BookmarkPresets.Fitness.UpperBodyPlank,
    };

    [Theory]
    [MemberData(nameof(AllPresets))]
    public void DefaultBookmarks_AreShiftedByTheTrigger_AndInTimeOrder(BookmarksPreset preset)
    {
        // With a 5 s trigger, a bookmark whose default offset is -1.5 s must come out at 3.5 s, as
        // the check on Time adds the two.
        var trigger = TimeSpan.FromSeconds(5);

        var bookmarks = preset.GetDefaultBookmarks(trigger).ToList();

        // The default list is matched to the preset's bookmark array index by index, so both count
        // and order must agree.
        Assert.Equal(preset.Bookmarks.Length, bookmarks.Count);
        for (int i = 0; i < bookmarks.Count; i++)
        {
            Assert.Equal(preset.Bookmarks[i].TypeID, bookmarks[i].TypeID);
            Assert.Equal(preset.Bookmarks[i].Name, bookmarks[i].Name);
            Assert.Equal(preset.Bookmarks[i].DefaultTimeRelativeToTrigger + trigger, bookmarks[i].Time);
            Assert.True(bookmarks[i].IsDefault);
        }

        // The presets must keep their bookmarks chronological: a bookmark list refuses any other order.
        var list = new BookmarkList(bookmarks);
        // All bookmarks made by GetDefaultBookmarks are marked default, so the list built from
        // them counts as default too.
        Assert.True(list.IsDefault);
        // The beginning-of-movement bookmark the preset names must be one of the bookmarks it
        // places.
        Assert.Contains(preset.GetBeginningOfMovementBookmark().TypeID, bookmarks.Select(b => b.TypeID));
    }

    [Fact]
    public void GolfPreset_ImpactSitsOnTheTrigger_BeforeItTakeAwayAndTop()
    {
        var golf = BookmarkPresets.Golf.GolfSwing3PointsPreset;

        // Impact has a zero offset, so in the default bookmarks it falls exactly on the trigger
        // and the other two must come before it.
        Assert.Equal(TimeSpan.Zero, golf.Impact.DefaultTimeRelativeToTrigger);
        Assert.True(golf.StartOfTakeAway.DefaultTimeRelativeToTrigger < golf.TopOfSwing.DefaultTimeRelativeToTrigger);
        Assert.True(golf.TopOfSwing.DefaultTimeRelativeToTrigger < golf.Impact.DefaultTimeRelativeToTrigger);
    }
}

/// <summary>
/// The time-ordered bookmark list and what the golf swing phases derive from it.
/// </summary>
public class BookmarkListTests
{
    /// <summary>
    /// Makes a bookmark of the given kind at that many seconds; it is not default unless asked, so
    /// lists built from it report IsDefault false.
    /// </summary>
    private static Bookmark At(BookmarkInfo info, double seconds, bool isDefault = false) =>
        info.Create(TimeSpan.FromSeconds(seconds), isDefault);

    private static readonly GolfSwing3PointsPreset Golf = BookmarkPresets.Golf.GolfSwing3PointsPreset;

    [Fact]
    public void OutOfOrderBookmarks_AreRefused()
    {
        // Top of swing at 2 s listed before take-away at 1 s breaks time order; a null entry is
        // refused with its own exception type.
        Assert.Throws<InvalidOperationException>(() => new BookmarkList(At(Golf.TopOfSwing, 2), At(Golf.StartOfTakeAway, 1)));
        Assert.Throws<ArgumentNullException>(() => new BookmarkList(new Bookmark[] { At(Golf.Impact, 1), null! }));
    }

    [Fact]
    public void VisibleData_PadsHalfASecondBefore_AndOneSecondAfter()
    {
        // Bookmarks at 1, 2 and 3 s give a visible range from 1 − 0.5 = 0.5 s to 3 + 1 = 4 s.
        var list = new BookmarkList(At(Golf.StartOfTakeAway, 1), At(Golf.TopOfSwing, 2), At(Golf.Impact, 3));

        Assert.Equal(TimeSpan.FromSeconds(0.5), list.VisibleDataStart);
        Assert.Equal(TimeSpan.FromSeconds(4), list.VisibleDataEnd);
        Assert.False(list.IsDefault);
        Assert.True(list.TryGet(Golf.TopOfSwing, out var top));
        Assert.Equal(TimeSpan.FromSeconds(2), top!.Time);
    }

    [Fact]
    public void DefaultList_IsEmpty_WithNoVisibleRange()
    {
        // The default value of the list, made without any constructor, must still behave as an
        // empty list with no range instead of failing.
        var list = default(BookmarkList);

        Assert.Empty(list);
        Assert.True(list.IsDefault);
        Assert.Null(list.VisibleDataStart);
        Assert.False(list.TryGet(Golf.Impact, out _));
    }

    [Fact]
    public void GolfPhases_FromAllThreeBookmarks()
    {
        // Take-away at 1 s, top at 2 s and impact at 2.5 s: address runs from zero to take-away,
        // downswing starts at the top, follow-through ends at 3 s and relax at 4 s.
        var phases = new GolfSwingPhases(new BookmarkList(At(Golf.StartOfTakeAway, 1), At(Golf.TopOfSwing, 2), At(Golf.Impact, 2.5)));

        Assert.Equal(TimeSpan.Zero, phases.AddressPhase!.Value.Start);
        Assert.Equal(TimeSpan.FromSeconds(1), phases.AddressPhase.Value.End);
        // The TakeAway key ends up holding the take-away span, not the address span.
        Assert.Equal(phases.TakeAwayPhase!.Value, phases.Intervals[GolfSwingPhasesEnum.TakeAway]);
        Assert.Equal(TimeSpan.FromSeconds(2), phases.DownSwingPhase!.Value.Start);
        Assert.Equal(TimeSpan.FromSeconds(3), phases.FollowThroughPhase!.Value.End);
        Assert.Equal(TimeSpan.FromSeconds(4), phases.RelaxPhase!.Value.End);
    }

    [Fact]
    public void GolfPhases_WithImpactOnly_HaveJustFollowThroughAndRelax()
    {
        // With only the impact bookmark, the phases needing take-away or top are null and only two
        // interval keys remain; IsDefault follows the default impact bookmark.
        var phases = new GolfSwingPhases(new BookmarkList(At(Golf.Impact, 1, isDefault: true)));

        Assert.Null(phases.AddressPhase);
        Assert.Null(phases.DownSwingPhase);
        Assert.Equal(new[] { GolfSwingPhasesEnum.FollowThrough, GolfSwingPhasesEnum.Relax }, phases.Intervals.Keys.OrderBy(k => k));
        Assert.True(phases.IsDefault);
    }
}
