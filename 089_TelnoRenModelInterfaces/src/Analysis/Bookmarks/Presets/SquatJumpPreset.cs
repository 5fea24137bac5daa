/*
 * Defines the squat jump bookmark preset: three bookmarks, each with a fixed GUID, a name and a
 * time offset, and three phases built from pairs of them. All of them are static, so every preset
 * instance hands out the same objects. The movement begins at Propulsion and ends at Landing.
 */
using MelraLin.Utils.Types.Extensions;

namespace TelnoRen.Model.Interfaces.Analysis.Bookmarks.Presets {
    public sealed class SquatJumpPreset: BookmarksPreset {
        private static readonly BookmarkInfo PropulsionStatic = new(new Guid("09A7A0DC-3E6F-40D7-BA9D-6371C241F356"), "Propulsion", -200.ms());
        private static readonly BookmarkInfo TakeoffStatic = new(new Guid("45FC4CE3-FB7E-4474-A6A9-1608F9786B22"), "Takeoff", 0.s());
        private static readonly BookmarkInfo LandingStatic = new(new Guid("050D26ED-7695-425F-9ED3-64E363BEAB89"), "Landing", 1000.ms());

        /// <summary>
        /// Each phase runs from its first bookmark to its second. With offsets of -200 ms, 0 s and
        /// 1000 ms, Concentric spans 200 ms of offset, Flight spans 1000 ms, and Total spans 1200
        /// ms.
        /// </summary>
        private static readonly PhaseInfo ConcentricPhaseStatic = new("Concentric", PropulsionStatic, TakeoffStatic);
        private static readonly PhaseInfo FlightPhaseStatic = new("Flight", TakeoffStatic, LandingStatic);
        private static readonly PhaseInfo TotalStatic = new("Total", PropulsionStatic, LandingStatic);

        /// <summary>
        /// The constructor is internal, so only this assembly creates the preset; the bookmarks go
        /// to the base in ascending offset order.
        /// </summary>
        internal SquatJumpPreset()
            : base("Squat Jump",
                [PropulsionStatic, TakeoffStatic, LandingStatic],
                [ConcentricPhaseStatic, FlightPhaseStatic, TotalStatic]) {
        }

        public BookmarkInfo Propulsion => PropulsionStatic;

        public BookmarkInfo Takeoff => TakeoffStatic;

        public BookmarkInfo Landing => LandingStatic;

        public override PhaseInfo Total => TotalStatic;

        public PhaseInfo ConcentricPhase => ConcentricPhaseStatic;

        public PhaseInfo FlightPhase => FlightPhaseStatic;

        public override BookmarkInfo GetBeginningOfMovementBookmark() => Propulsion;

        public override BookmarkInfo GetEndOfMovementBookmark() => Landing;
    }
}
