/*
 * Defines a baseball preset with three bookmarks held as static instances. The constructor passes
 * them to the base in the order Load, Swing initiation, Contact, and named properties return the
 * same instances. The beginning-of-movement bookmark is read from
 * BookmarkPresets.Baseball.Preset3Point.Load.
 */
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;

namespace TelnoRen.Model.Interfaces.Analysis.Bookmarks.Presets;

public sealed class Baseball3PointsPreset : BookmarksPreset
{
    internal Baseball3PointsPreset() : base("Baseball - 3 points", new[] { LoadStatic, SwingInitiationStatic, ContactStatic })
    {
    }

    public BookmarkInfo Load => LoadStatic;

    public BookmarkInfo SwingInitiation => SwingInitiationStatic;

    public BookmarkInfo Contact => ContactStatic;

    public override BookmarkInfo GetBeginningOfMovementBookmark() => BookmarkPresets.Baseball.Preset3Point.Load;

    /// <summary>
    /// Static initializers run before any instance is constructed, so the array built in the
    /// constructor never holds null entries.
    /// </summary>
    private static readonly BookmarkInfo LoadStatic = new ("9c03d9c1-88a5-4393-ac6e-c787b133c687", "Load", -1.s());
    private static readonly BookmarkInfo SwingInitiationStatic = new ("40bb257d-28af-4427-b369-a4a39073928d", "Swing initiation", -100.ms());
    private static readonly BookmarkInfo ContactStatic = new ("dce8789d-3469-4140-9919-1c5d2d3a201b", "Contact", 0.s());
}
