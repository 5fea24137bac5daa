/*
 * Defines the three-point golf swing preset: Start of Take Away at -1000 ms, Top of Swing at -330
 * ms and Impact on the trigger. Back swing and Down swing phases sit between them, and Total
 * covers the whole swing. The offsets equal Generic3PointsPreset's, but the type IDs and names
 * differ.
 */
using MelraLin.Utils.Types.Extensions;
using System;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Locations;

namespace TelnoRen.Model.Interfaces.Analysis.Bookmarks.Presets;

public sealed class GolfSwing3PointsPreset : BookmarksPreset
{
    /// <summary>
    /// The array lists the bookmarks in time order, even though the fields below declare Impact
    /// first. This array, not declaration order, decides the order GetDefaultBookmarks returns.
    /// </summary>
    internal GolfSwing3PointsPreset() : base("Golf Swing - 3 points", new[] { StartOfTakeAwayStatic, TopOfSwingStatic, ImpactStatic }, new[] { BackSwingStatic, DownSwingStatic, TotalStatic })
    {
    }

    public BookmarkInfo Impact => ImpactStatic;
    public BookmarkInfo StartOfTakeAway => StartOfTakeAwayStatic;
    public BookmarkInfo TopOfSwing => TopOfSwingStatic;
    public override PhaseInfo Total => TotalStatic;
    public PhaseInfo BackSwing => BackSwingStatic;
    public PhaseInfo DownSwing => DownSwingStatic;


    private static readonly BookmarkInfo ImpactStatic = new BookmarkInfo(Guid.Parse("269cf972-5d8d-41b5-9e4c-758367b62426"), "Impact", TimeSpan.FromSeconds(0));
    private static readonly BookmarkInfo StartOfTakeAwayStatic = new BookmarkInfo(Guid.Parse("5bdb8bfd-2576-4cc1-a9fe-af8b37299a97"), "Start of Take Away", TimeSpan.FromMilliseconds(-1000));
    private static readonly BookmarkInfo TopOfSwingStatic = new BookmarkInfo(Guid.Parse("4161f12f-ba49-4b9c-a1a0-48ec9be76a45"), "Top of Swing", TimeSpan.FromMilliseconds(-330));

    private static readonly PhaseInfo BackSwingStatic = new PhaseInfo("Back swing", StartOfTakeAwayStatic, TopOfSwingStatic);
    private static readonly PhaseInfo DownSwingStatic = new PhaseInfo("Down swing", TopOfSwingStatic, ImpactStatic);
    private static readonly PhaseInfo TotalStatic = new PhaseInfo("Total", StartOfTakeAwayStatic, ImpactStatic);

    /// <summary>
    /// Reads the bookmark through BookmarkPresets.Golf.GolfSwing3PointsPreset rather than through
    /// this instance's own property.
    /// </summary>
    public override BookmarkInfo GetBeginningOfMovementBookmark()
    {
        return BookmarkPresets.Golf.GolfSwing3PointsPreset.StartOfTakeAway;
    }

    public override BookmarkInfo GetEndOfMovementBookmark()
    {
        return BookmarkPresets.Golf.GolfSwing3PointsPreset.Impact;
    }
}
