/*
 * Defines the three-point softball pitching preset: Load at -1 s, Foot Plant at -300 ms and
 * Release on the trigger. It has a Load to Foot Plant phase, a Foot Plant to Release phase and a
 * Total from Load to Release. Load and Release also serve as the beginning and end of movement.
 */
using MelraLin.Utils.Types.Extensions;
using System;

namespace TelnoRen.Model.Interfaces.Analysis.Bookmarks.Presets;

public sealed class SoftballPitching3PointsPreset : BookmarksPreset
{
    /// <summary>
    /// The defaults come out in Load, Foot Plant, Release order, so a trigger at 2 s puts them at 1
    /// s, 1.7 s and 2 s.
    /// </summary>
    internal SoftballPitching3PointsPreset() : base("Softball Pitching - 3 points", 
        new[] { LoadStatic, FootPlantStatic, ReleaseStatic },
        new[] { LoadToFootPlantPhaseStatic, FootPlantToReleasePhaseStatic, TotalStatic })
    {
    }

    public BookmarkInfo Load => LoadStatic;
    public BookmarkInfo FootPlant => FootPlantStatic;
    public BookmarkInfo Release => ReleaseStatic;
    
    public override PhaseInfo Total => TotalStatic;
    public PhaseInfo LoadToFootPlantPhase => LoadToFootPlantPhaseStatic;
    public PhaseInfo FootPlantToReleasePhase => FootPlantToReleasePhaseStatic;

    private static readonly BookmarkInfo LoadStatic = new BookmarkInfo(Guid.Parse("a1b2c3d4-e5f6-7890-abcd-ef1234567890"), "Load", -1.s());
    private static readonly BookmarkInfo FootPlantStatic = new BookmarkInfo(Guid.Parse("b2c3d4e5-f6a7-8901-bcde-f12345678901"), "Foot Plant", -300.ms());
    private static readonly BookmarkInfo ReleaseStatic = new BookmarkInfo(Guid.Parse("c3d4e5f6-a7b8-9012-cdef-123456789012"), "Release", -0.s());

    /// <summary>
    /// Both phases use Foot Plant as their shared boundary, and Total spans their combined range.
    /// </summary>
    private static readonly PhaseInfo LoadToFootPlantPhaseStatic = new PhaseInfo("Load to Foot Plant", LoadStatic, FootPlantStatic);
    private static readonly PhaseInfo FootPlantToReleasePhaseStatic = new PhaseInfo("Foot Plant to Release", FootPlantStatic, ReleaseStatic);
    private static readonly PhaseInfo TotalStatic = new PhaseInfo("Total", LoadStatic, ReleaseStatic);

    public override BookmarkInfo GetBeginningOfMovementBookmark()
    {
        return Load;
    }

    public override BookmarkInfo GetEndOfMovementBookmark()
    {
        return Release;
    }
}
