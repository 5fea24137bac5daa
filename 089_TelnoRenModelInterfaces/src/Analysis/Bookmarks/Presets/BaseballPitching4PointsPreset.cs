/*
 * Describes a four-point baseball pitching preset with Max Knee Height, Footstrike, Max External
 * Rotation and Release at -1 s, -300 ms, -100 ms and zero from the trigger. Three consecutive
 * phases chain these points end to start, and Total runs from the first point to the last. The
 * beginning and end of movement are the first and last bookmarks in the list.
 */
using MelraLin.Utils.Types.Extensions;
using System;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Locations;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks.Presets;

namespace TelnoRen.Model.Interfaces.Analysis.Bookmarks.Presets;

public sealed class BaseballPitching4PointsPreset : BookmarksPreset
{
    /// <summary>
    /// GetDefaultBookmarks returns the bookmarks in this array's order. With a trigger 2 s into the
    /// take, the defaults land at 1 s, 1.7 s, 1.9 s and 2 s.
    /// </summary>
    internal BaseballPitching4PointsPreset() : base("Baseball - 4 points", 
        new[] { MaxKneeHeightStatic, FootStrikeStatic, MaxExternalRotationStatic, ReleaseStatic },
        new[] { StridePhaseStatic, CockingPhaseStatic, AccelerationPhaseStatic, TotalStatic })
    {
    }

    public BookmarkInfo MaxKneeHeight => MaxKneeHeightStatic;
    public BookmarkInfo FootStrike => FootStrikeStatic;
    public BookmarkInfo MaxExternalRotation => MaxExternalRotationStatic;
    public BookmarkInfo Release => ReleaseStatic;
    
    public override PhaseInfo Total => TotalStatic;
    public PhaseInfo StridePhase => StridePhaseStatic;
    public PhaseInfo CockingPhase => CockingPhaseStatic;
    public PhaseInfo AccelerationPhase => AccelerationPhaseStatic;

    private static readonly BookmarkInfo MaxKneeHeightStatic = new BookmarkInfo(Guid.Parse("376670e8-a220-475e-b5f8-465a65397a9d"), "Max Knee Height", -1.s());
    private static readonly BookmarkInfo FootStrikeStatic = new BookmarkInfo(Guid.Parse("2991ee19-0516-482c-a973-d42951b3a8a9"), "Footstrike", -300.ms());
    private static readonly BookmarkInfo MaxExternalRotationStatic = new BookmarkInfo(Guid.Parse("f40a3114-4977-44d4-a277-733b390db7f7"), "Max External Rotation", -100.ms());
    private static readonly BookmarkInfo ReleaseStatic = new BookmarkInfo(Guid.Parse("569b05c4-ec01-453b-8249-b1e4beb473cd"), "Release", -0.s());

    /// <summary>
    /// Each phase ends on the same BookmarkInfo that starts the next phase, so the phases tile the
    /// movement without gaps.
    /// </summary>
    private static readonly PhaseInfo StridePhaseStatic = new PhaseInfo("Stride", MaxKneeHeightStatic, FootStrikeStatic);
    private static readonly PhaseInfo CockingPhaseStatic = new PhaseInfo("Cocking", FootStrikeStatic, MaxExternalRotationStatic);
    private static readonly PhaseInfo AccelerationPhaseStatic = new PhaseInfo("Acceleration", MaxExternalRotationStatic, ReleaseStatic);
    private static readonly PhaseInfo TotalStatic = new PhaseInfo("Total", MaxKneeHeightStatic, ReleaseStatic);

    public override BookmarkInfo GetBeginningOfMovementBookmark()
    {
        return MaxKneeHeight;
    }

    public override BookmarkInfo GetEndOfMovementBookmark()
    {
        return Release;
    }
}
