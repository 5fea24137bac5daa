/*
 * Sets up the isometric mid-thigh pull preset with five bookmarks, SoM, SoH, Peak Force, EoH and
 * EoM, at -1000, -500, 2000, 8000 and 9000 ms from the trigger. Four phases chain them as
 * Preparation, Initial Pull, Hold and Release, and Total runs from SoM to EoM. Three of the five
 * defaults fall after the trigger.
 */
using MelraLin.Utils.Types.Extensions;
using System;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Locations;

namespace TelnoRen.Model.Interfaces.Analysis.Bookmarks.Presets;

public sealed class IMTPPreset : BookmarksPreset
{
    /// <summary>
    /// For a trigger 1.5 s into the take, the defaults land at 0.5, 1.0, 3.5, 9.5 and 10.5 s, in
    /// this array's order.
    /// </summary>
    internal IMTPPreset() : base("Isometric Mid-Thigh Pull", new[] { StartOfMovementStatic, StartOfHoldStatic, PeakForceStatic, EndOfHoldStatic, EndOfMovementStatic },
        new[] { PreparationPhaseStatic, InitialPullPhaseStatic, HoldPhaseStatic, ReleasePhaseStatic, TotalStatic })
    {
    }

    public BookmarkInfo StartOfMovement => StartOfMovementStatic;
    public BookmarkInfo StartOfHold => StartOfHoldStatic;
    public BookmarkInfo PeakForce => PeakForceStatic;
    public BookmarkInfo EndOfHold => EndOfHoldStatic;
    public BookmarkInfo EndOfMovement => EndOfMovementStatic;

    public override PhaseInfo Total => TotalStatic;
    public PhaseInfo PreparationPhase => PreparationPhaseStatic;
    public PhaseInfo InitialPullPhase => InitialPullPhaseStatic;
    public PhaseInfo HoldPhase => HoldPhaseStatic;
    public PhaseInfo ReleasePhase => ReleasePhaseStatic;

    private static readonly BookmarkInfo StartOfMovementStatic = new BookmarkInfo(Guid.Parse("D24C8AD1-7EF3-407D-AF84-649E3D88B924"), "SoM", -1000.ms());
    private static readonly BookmarkInfo StartOfHoldStatic = new BookmarkInfo(Guid.Parse("5ed2298c-8684-403d-9e49-b71dcac83a30"), "SoH", -500.ms());
    /// <summary>
    /// The Hold phase starts here at Peak Force, not at SoH. SoH instead opens Initial Pull, so
    /// HoldPhase spans Peak Force to EoH.
    /// </summary>
    private static readonly BookmarkInfo PeakForceStatic = new BookmarkInfo(Guid.Parse("FC96A6DE-B779-40D1-8E28-9694565D497E"), "Peak Force", 2000.ms());
    private static readonly BookmarkInfo EndOfHoldStatic = new BookmarkInfo(Guid.Parse("27ef4540-0895-4829-86df-aae17ecbb341"), "EoH", 8000.ms());
    private static readonly BookmarkInfo EndOfMovementStatic = new BookmarkInfo(Guid.Parse("5046DD3C-2A59-4863-97EA-7315F892961D"), "EoM", 9000.ms());

    /// <summary>
    /// Phases reference the bookmark fields above, and static initializers run in order. Moving
    /// these lines up would pass null and throw.
    /// </summary>
    private static readonly PhaseInfo PreparationPhaseStatic = new PhaseInfo("Preparation", StartOfMovementStatic, StartOfHoldStatic);
    private static readonly PhaseInfo InitialPullPhaseStatic = new PhaseInfo("Initial Pull", StartOfHoldStatic, PeakForceStatic);
    private static readonly PhaseInfo HoldPhaseStatic = new PhaseInfo("Hold", PeakForceStatic, EndOfHoldStatic);
    private static readonly PhaseInfo ReleasePhaseStatic = new PhaseInfo("Release", EndOfHoldStatic, EndOfMovementStatic);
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
