/*
 * Provides a two-bookmark golf drill preset with SoD at -500 ms and EoD at +500 ms around the
 * trigger. Its single Total phase spans the whole drill, and those two bookmarks serve as the
 * beginning and end of movement.
 */
using MelraLin.Utils.Types.Extensions;
using System;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Locations;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
namespace TelnoRen.Model.Interfaces.Analysis.Bookmarks.Presets;

public sealed class GolfDrillPreset : BookmarksPreset
{
    /// <summary>
    /// The same two-point window as DynamicBalancePreset, under its own name and type IDs.
    /// </summary>
    internal GolfDrillPreset() : base("Golf Drill", new[] { StartOfDrillStatic, EndOfDrillStatic }, new[] { TotalStatic })
    {
    }

    public BookmarkInfo StartOfDrill => StartOfDrillStatic;
    public BookmarkInfo EndOfDrill => EndOfDrillStatic;
    public override PhaseInfo Total => TotalStatic;

    /// <summary>
    /// With a trigger at 4 s, the defaults fall at 3.5 s and 4.5 s, and Total covers that 1 s
    /// window.
    /// </summary>
    private static readonly BookmarkInfo StartOfDrillStatic = new BookmarkInfo(Guid.Parse("311ec0ff-0d6d-4390-b99c-fb14b84e2859"), "SoD", -500.ms());
    private static readonly BookmarkInfo EndOfDrillStatic = new BookmarkInfo(Guid.Parse("a70ad2dd-ced7-4b3c-bc93-e5ef93028bad"), "EoD", 500.ms());

    private static readonly PhaseInfo TotalStatic = new PhaseInfo("Total", StartOfDrillStatic, EndOfDrillStatic);

    public override BookmarkInfo GetBeginningOfMovementBookmark()
    {
        return StartOfDrill;
    }

    public override BookmarkInfo GetEndOfMovementBookmark()
    {
        return EndOfDrill;
    }
}
