/*
 * Sets up the countermovement jump preset with five bookmarks, from Unweighting at -800 ms through
 * Braking, Propulsion and Takeoff to Landing at +1000 ms from the trigger. Four back-to-back
 * phases connect them, and Total spans Unweighting to Landing. The defaults put Takeoff exactly on
 * the trigger, and Landing is the only default placed after it.
 */
using MelraLin.Utils.Types.Extensions;
using System;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Locations;

namespace TelnoRen.Model.Interfaces.Analysis.Bookmarks.Presets;

public sealed class CounterMovementJumpPreset : BookmarksPreset
{
    /// <summary>
    /// With a trigger 1.5 s into the take, GetDefaultBookmarks places these at 0.7, 1.0, 1.3, 1.5
    /// and 2.5 s. That follows this array's order, which is also increasing time.
    /// </summary>
    internal CounterMovementJumpPreset() : base("Countermovement Jump", new[] { UnweightingStatic, BrakingStatic, PropulsionStatic, TakeoffStatic, LandingStatic },
        new[] { UnweighingPhaseStatic, BrakingPhaseStatic, PropulsionPhaseStatic, FlightPhaseStatic, TotalStatic })
    {
    }

    public BookmarkInfo Unweighting => UnweightingStatic;
    public BookmarkInfo Braking => BrakingStatic;
    public BookmarkInfo Propulsion => PropulsionStatic;
    public BookmarkInfo Takeoff => TakeoffStatic;
    public BookmarkInfo Landing => LandingStatic;

    public override PhaseInfo Total => TotalStatic;
    public PhaseInfo UnweighingPhase => UnweighingPhaseStatic;
    public PhaseInfo BrakingPhase => BrakingPhaseStatic;
    public PhaseInfo PropulsionPhase => PropulsionPhaseStatic;
    public PhaseInfo FlightPhase => FlightPhaseStatic;

    private static readonly BookmarkInfo UnweightingStatic = new BookmarkInfo(Guid.Parse("D32106CF-FCEE-472D-8750-53049EBC4E1A"), "Unweighting", -800.ms());
    private static readonly BookmarkInfo BrakingStatic = new BookmarkInfo(Guid.Parse("0A4CF096-A430-47D3-ABBA-51C50FEBE888"), "Braking", -500.ms());
    private static readonly BookmarkInfo PropulsionStatic = new BookmarkInfo(Guid.Parse("D83AAD1E-1269-4F71-9FBE-19A0131092CD"), "Propulsion", -200.ms());
    private static readonly BookmarkInfo TakeoffStatic = new BookmarkInfo(Guid.Parse("094FE631-BE63-46C6-89B7-C833E7D3A997"), "Takeoff", 0.s());
    private static readonly BookmarkInfo LandingStatic = new BookmarkInfo(Guid.Parse("7A1DC0CB-5647-4EE8-9EF6-CC901197AAB9"), "Landing", 1000.ms());

    /// <summary>
    /// Phases are declared after every bookmark they reference because static initializers run top
    /// to bottom. A null point here would make PhaseInfo throw during type initialization.
    /// </summary>
    private static readonly PhaseInfo UnweighingPhaseStatic = new PhaseInfo("Unweighing", UnweightingStatic, BrakingStatic);
    private static readonly PhaseInfo BrakingPhaseStatic = new PhaseInfo("Braking", BrakingStatic, PropulsionStatic);
    private static readonly PhaseInfo PropulsionPhaseStatic = new PhaseInfo("Propulsion", PropulsionStatic, TakeoffStatic);
    private static readonly PhaseInfo FlightPhaseStatic = new PhaseInfo("Flight", TakeoffStatic, LandingStatic);
    private static readonly PhaseInfo TotalStatic = new PhaseInfo("Total", UnweightingStatic, LandingStatic);

    public override BookmarkInfo GetBeginningOfMovementBookmark()
    {
        return Unweighting;
    }

    public override BookmarkInfo GetEndOfMovementBookmark()
    {
        return Landing;
    }
}
