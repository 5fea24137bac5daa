/*
 * Defines the static balance preset: a start bookmark, an end bookmark, and one Total phase
 * spanning them. The fields are static and shared by every instance, and the beginning and end
 * overrides return these same two bookmarks.
 */
using MelraLin.Utils.Types.Extensions;

namespace TelnoRen.Model.Interfaces.Analysis.Bookmarks.Presets {
    public sealed class StaticBalancePreset: BookmarksPreset {
        /// <summary>
        /// The two offsets are -500 ms and +500 ms, symmetric around zero and 1000 ms apart.
        /// </summary>
        private static readonly BookmarkInfo StartOfMovementStatic = new(new Guid("F85A2D56-7281-4108-84F2-BBE6A45FDA42"), "SoM", -500.ms());
        private static readonly BookmarkInfo EndOfMovementStatic = new(new Guid("9E90AEC9-39E1-402C-9E57-653421CF03EF"), "EoM", 500.ms());

        private static readonly PhaseInfo TotalStatic = new("Total", StartOfMovementStatic, EndOfMovementStatic);

        internal StaticBalancePreset()
            : base("Static Balance",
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
