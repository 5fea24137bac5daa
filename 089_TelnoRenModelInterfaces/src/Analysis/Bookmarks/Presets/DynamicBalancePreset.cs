/*
 * Provides a two-bookmark preset with SoM at -500 ms and EoM at +500 ms around the trigger. A
 * single Total phase runs between them, and those same two bookmarks mark the beginning and end of
 * movement.
 */
using MelraLin.Utils.Types.Extensions;
using System;

namespace TelnoRen.Model.Interfaces.Analysis.Bookmarks.Presets;

public sealed class DynamicBalancePreset : BookmarksPreset
{
    /// <summary>
    /// With no bookmarks in between, Total is the preset's only phase. A trigger at 4 s gives
    /// defaults at 3.5 s and 4.5 s.
    /// </summary>
    internal DynamicBalancePreset() : base("Dynamic Balance", new[] { StartOfMovementStatic, EndOfMovementStatic }, new[] { TotalStatic })
    {
    }

    public BookmarkInfo StartOfMovement => StartOfMovementStatic;
    public BookmarkInfo EndOfMovement => EndOfMovementStatic;
    public override PhaseInfo Total => TotalStatic;

    private static readonly BookmarkInfo StartOfMovementStatic = new BookmarkInfo(Guid.Parse("15A58CE1-512C-4E89-B533-CC3F9D71763B"), "SoM", -500.ms());
    private static readonly BookmarkInfo EndOfMovementStatic = new BookmarkInfo(Guid.Parse("178D8AFD-ED47-4C37-82A8-E0E5C4C4864A"), "EoM", 500.ms());

    private static readonly PhaseInfo TotalStatic = new PhaseInfo("Total", StartOfMovementStatic, EndOfMovementStatic);

    public override BookmarkInfo GetBeginningOfMovementBookmark()
    {
        return StartOfMovement;
    }

    public override BookmarkInfo GetEndOfMovementBookmark()
    {
        return EndOfMovement;
    }
}
