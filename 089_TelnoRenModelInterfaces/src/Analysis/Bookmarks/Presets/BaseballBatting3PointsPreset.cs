/*
 * Defines the three-point baseball batting preset: Load, Swing initiation and Contact, with
 * default offsets of -1 s, -100 ms and 0 from the trigger, plus Loading, Swing and Total phases
 * built from those points. The bookmarks are passed to the base class in time order, and
 * GetDefaultBookmarks returns them in that order.
 */
using MelraLin.Utils.Types.Extensions;
using System;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Locations;

namespace TelnoRen.Model.Interfaces.Analysis.Bookmarks.Presets;

public sealed class BaseballBatting3PointsPreset : BookmarksPreset
{
    internal BaseballBatting3PointsPreset() : base("Baseball - 3 points", new[] { LoadStatic, SwingInitiationStatic, ContactStatic }, new []{ LoadingPhaseStatic, LaunchingPhaseStatic, TotalStatic })
    {
    }

    public BookmarkInfo Load => LoadStatic;
    public BookmarkInfo SwingInitiation => SwingInitiationStatic;
    public BookmarkInfo Contact => ContactStatic;
    public override PhaseInfo Total => TotalStatic;
    public PhaseInfo LoadingPhase => LoadingPhaseStatic;
    public PhaseInfo LaunchingPhase => LaunchingPhaseStatic;


    private static readonly BookmarkInfo LoadStatic = new BookmarkInfo(Guid.Parse("9c03d9c1-88a5-4393-ac6e-c787b133c687"), "Load", -1.s());
    private static readonly BookmarkInfo SwingInitiationStatic = new BookmarkInfo(Guid.Parse("40bb257d-28af-4427-b369-a4a39073928d"), "Swing initiation", -100.ms());
    private static readonly BookmarkInfo ContactStatic = new BookmarkInfo(Guid.Parse("dce8789d-3469-4140-9919-1c5d2d3a201b"), "Contact", 0.s());

    /// <summary>
    /// Static fields are initialized top to bottom, so these phases must stay below the bookmark
    /// fields. If they were moved above, they would receive null and PhaseInfo would throw.
    /// </summary>
    private static readonly PhaseInfo LoadingPhaseStatic = new PhaseInfo("Loading", LoadStatic, SwingInitiationStatic);
    private static readonly PhaseInfo LaunchingPhaseStatic = new PhaseInfo("Swing", SwingInitiationStatic, ContactStatic);
    private static readonly PhaseInfo TotalStatic = new PhaseInfo("Total", LoadStatic, ContactStatic);
    
    public override BookmarkInfo GetBeginningOfMovementBookmark()
    {
        return Load;
    }

    public override BookmarkInfo GetEndOfMovementBookmark()
    {
        return Contact;
    }
}
