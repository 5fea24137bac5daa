/*
 * Defines the three-point ski jump preset: Before Jump at -1 s, Start of Jump (110% force) at -100
 * ms and Take-Off on the trigger. Prepare and Jump phases lie between them, and Total runs from
 * standstill to take-off.
 */
using MelraLin.Utils.Types.Extensions;
using System;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Locations;

namespace TelnoRen.Model.Interfaces.Analysis.Bookmarks.Presets;

public sealed class SkiJump3PointsPreset : BookmarksPreset
{
    /// <summary>
    /// The array order is also time order, so GetDefaultBookmarks with a trigger 2 s into the take
    /// gives 1 s, 1.9 s and 2 s.
    /// </summary>
    internal SkiJump3PointsPreset() : base("SkiJump - 3 points", new[] { StandstillBeforeJumpStatic, StartOfJump110PercentForceStatic, TakeOffStatic }, new[] { PreparePhaseStatic, JumpPhaseStatic, TotalStatic })
    {
    }

    public BookmarkInfo StandstillBeforeJump => StandstillBeforeJumpStatic;
    public BookmarkInfo StartOfJump110PercentForce => StartOfJump110PercentForceStatic;
    public BookmarkInfo TakeOff => TakeOffStatic;
    public override PhaseInfo Total => TotalStatic;
    public PhaseInfo PreparePhase => PreparePhaseStatic;
    public PhaseInfo JumpPhase => JumpPhaseStatic;

    private static readonly BookmarkInfo StandstillBeforeJumpStatic = new BookmarkInfo(Guid.Parse("e1de81a9-19e5-4eeb-81a9-9967e443f1da"), "Before Jump", -1.s());
    private static readonly BookmarkInfo StartOfJump110PercentForceStatic = new BookmarkInfo(Guid.Parse("9913de21-b217-4697-8ef3-494e35c2be39"), "Start of Jump (110% force)", -100.ms());
    private static readonly BookmarkInfo TakeOffStatic = new BookmarkInfo(Guid.Parse("eaf1c51b-d5a8-43f3-a94d-40bbbf151ef3"), "Take-Off", 0.ms());

    /// <summary>
    /// Prepare ends on the bookmark where Jump begins, and Total covers both phases.
    /// </summary>
    private static readonly PhaseInfo PreparePhaseStatic = new PhaseInfo("Prepare", StandstillBeforeJumpStatic, StartOfJump110PercentForceStatic);
    private static readonly PhaseInfo JumpPhaseStatic = new PhaseInfo("Jump", StartOfJump110PercentForceStatic, TakeOffStatic);
    private static readonly PhaseInfo TotalStatic = new PhaseInfo("Total", StandstillBeforeJumpStatic, TakeOffStatic);

    /// <summary>
    /// Beginning and end are read through BookmarkPresets.SkiJump.SkiJump3PointsPreset rather than
    /// through this instance's own properties.
    /// </summary>
    public override BookmarkInfo GetBeginningOfMovementBookmark()
    {
        return BookmarkPresets.SkiJump.SkiJump3PointsPreset.StandstillBeforeJump;
    }

    public override BookmarkInfo GetEndOfMovementBookmark()
    {
        return BookmarkPresets.SkiJump.SkiJump3PointsPreset.TakeOff;
    }
}
