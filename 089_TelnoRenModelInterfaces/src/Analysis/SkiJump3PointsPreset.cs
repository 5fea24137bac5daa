using MelraLin.Utils.Types.Extensions;

namespace TelnoRen.Model.Interfaces.Analysis
{
    // These presets have a fixed number of bookmarks and their identifiers do not change over time. As such, they
    // can be used throughout the codebase. If the analysis function changes in the future (i.e. for a particular
    // sport the bookmarks analysis is no longer conducted), discontinue its use rather than change what it does.
    public class SkiJump3PointsPreset : BookmarksPreset
    {
        /// <summary>
        /// Constructor is internal, so outside this assembly these bookmarks are reached through
        /// the static fields rather than new instances.
        /// </summary>
        internal SkiJump3PointsPreset() : base("SkiJump - 3 points", new[]
        {
            StandstillBeforeJumpStatic, StartOfJump110PercentForceStatic, TakeOffStatic
        })
        {
        }

        /// <summary>
        /// Instance properties return the same static objects, so comparing against either form
        /// matches.
        /// </summary>
        public BookmarkInfo StandstillBeforeJump => StandstillBeforeJumpStatic;
        public BookmarkInfo StartOfJump110PercentForce => StartOfJump110PercentForceStatic;
        public BookmarkInfo TakeOff => TakeOffStatic;

        /// <summary>
        /// Offsets are relative to take-off: one second before, then 100 ms before, then take-off
        /// itself at zero.
        /// </summary>
        public static readonly BookmarkInfo StandstillBeforeJumpStatic =
            new BookmarkInfo("e1de81a9-19e5-4eeb-81a9-9967e443f1da", "Before Jump", -1.s());

        public static readonly BookmarkInfo StartOfJump110PercentForceStatic =
            new BookmarkInfo("9913de21-b217-4697-8ef3-494e35c2be39", "Start of Jump (110% force)", -100.ms());

        public static readonly BookmarkInfo TakeOffStatic =
            new BookmarkInfo("eaf1c51b-d5a8-43f3-a94d-40bbbf151ef3", "Take-Off", 0.ms());
    }
}
