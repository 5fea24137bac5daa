/*
 * Defines the upper body plank preset. It has the same structure as static balance, with its own
 * GUIDs and display name. The start and end bookmarks are static, the single Total phase spans
 * them, and they serve as the movement's beginning and end.
 */
using MelraLin.Utils.Types.Extensions;

namespace TelnoRen.Model.Interfaces.Analysis.Bookmarks.Presets {
    public sealed class UpperBodyPlankPreset: BookmarksPreset {
        /// <summary>
        /// The offsets again sit at -500 ms and +500 ms, so Total covers 1000 ms of offset.
        /// </summary>
        private static readonly BookmarkInfo StartOfMovementStatic = new(new Guid("C806B385-0297-4D26-9BA8-FADBCE052408"), "SoM", -500.ms());
        private static readonly BookmarkInfo EndOfMovementStatic = new(new Guid("ECC7A1BD-4400-45DD-A3BA-95A9AB278284"), "EoM", 500.ms());

        private static readonly PhaseInfo TotalStatic = new("Total", StartOfMovementStatic, EndOfMovementStatic);

        internal UpperBodyPlankPreset()
            : base("Upper Body Plank",
                [StartOfMovementStatic, EndOfMovementStatic],
                [TotalStatic]) {
        }

        public BookmarkInfo StartOfMovement => StartOfMovementStatic;

        public BookmarkInfo EndOfMovement => EndOfMovementStatic;

        public override PhaseInfo Total => TotalStatic;

        public override BookmarkInfo GetBeginningOfMovementBookmark() => StartOfMovement;

        public override BookmarkInfo GetEndOfMovementBookmark() => EndOfMovement;
    }
}
