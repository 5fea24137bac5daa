/*
 * Defines a generic three-point preset with bookmarks labelled 1, 2 and 3 at -1000 ms, -330 ms and
 * 0 from the trigger. Two consecutive phases join them, and Total runs from point 1 to point 3, so
 * a trigger at 2 s gives defaults at 1 s, 1.67 s and 2 s.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Locations;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks.Presets;
namespace TelnoRen.Model.Interfaces.Analysis.Bookmarks.Presets;

public sealed class Generic3PointsPreset : BookmarksPreset
{
    internal Generic3PointsPreset() : base("Generic - 3 points", new[] { Point1Static, Point2Static, Point3Static }, new[] { Phase1Static, Phase2Static, TotalStatic })
    {
    }

    public BookmarkInfo Point1 => Point1Static;
    public BookmarkInfo Point2 => Point2Static;
    public BookmarkInfo Point3 => Point3Static;
    public override PhaseInfo Total => TotalStatic;
    public PhaseInfo Phase1 => Phase1Static;
    public PhaseInfo Phase2 => Phase2Static;

    /// <summary>
    /// Unlike the phase fields, these definitions are public static, so other code can reach them
    /// without a preset instance. They are built with TimeSpan factories rather than the s() and
    /// ms() extensions.
    /// </summary>
    public static readonly BookmarkInfo Point1Static = new BookmarkInfo(Guid.Parse("81ca037a-b5ca-479e-a4f5-4d574fe44a86"), "1", TimeSpan.FromMilliseconds(-1000));
    public static readonly BookmarkInfo Point2Static = new BookmarkInfo(Guid.Parse("41c0af8c-cd5b-4a18-bc88-424cd4bcc145"), "2", TimeSpan.FromMilliseconds(-330));
    public static readonly BookmarkInfo Point3Static = new BookmarkInfo(Guid.Parse("e2f84dee-016d-46fc-97f9-1dfe1627f794"), "3", TimeSpan.FromSeconds(0));

    private static readonly PhaseInfo Phase1Static = new PhaseInfo("Phase 1", Point1Static, Point2Static);
    private static readonly PhaseInfo Phase2Static = new PhaseInfo("Phase 2", Point2Static, Point3Static);

    /// <summary>
    /// Uses the same name as FullMovementPhaseName, like the Total phase of each other preset.
    /// </summary>
    private static readonly PhaseInfo TotalStatic = new PhaseInfo("Total", Point1Static, Point3Static);

    public override BookmarkInfo GetBeginningOfMovementBookmark()
    {
        return Point1;
    }

    public override BookmarkInfo GetEndOfMovementBookmark()
    {
        return Point3;
    }
}
