/*
 * Turns a golf bookmark list into time intervals for the swing phases. The constructor looks up
 * three bookmarks by type ID from the three-point golf preset and builds each phase whose bounding
 * bookmarks exist. It stores each phase in a nullable property and also puts it into the Intervals
 * dictionary under a phase key. The last two phases have fixed lengths counted from impact.
 * ToString prints the properties that are set, then every dictionary entry.
 */
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using MelraLin.Utils.Types;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using static TelnoRen.Model.Interfaces.Analysis.Bookmarks.BookmarkPresets.Golf;
using System.Text;

namespace TelnoRen.Model.Interfaces.Analysis.Activities.GolfSwing {
    public sealed class GolfSwingPhases {
        /// <summary>
        /// Starts empty and is filled only for phases whose bookmarks were found, so callers must
        /// expect missing keys.
        /// </summary>
        public IDictionary<GolfSwingPhasesEnum, TimeInterval> Intervals { get; } = new Dictionary<GolfSwingPhasesEnum, TimeInterval>();
        public GolfSwingPhases(BookmarkList bookmarks) {
            // Each lookup can come back null when the list lacks that bookmark; every phase below
            // checks for the bookmarks it needs before building.
            var startOfTakeAway = bookmarks.TryGetBookmarkFromTypeID(GolfSwing3PointsPreset.StartOfTakeAway.TypeID);
            var topOfSwing = bookmarks.TryGetBookmarkFromTypeID(GolfSwing3PointsPreset.TopOfSwing.TypeID);
            var impact = bookmarks.TryGetBookmarkFromTypeID(GolfSwing3PointsPreset.Impact.TypeID);

            if (startOfTakeAway != null) {
                // The address phase runs from time zero to the start of the take-away: a take-away
                // bookmark at 1.2 s gives 0 to 1.2 s.
                var addressPhase = new TimeInterval(TimeSpan.Zero, startOfTakeAway.Time);
                AddressPhase = addressPhase;
                Intervals[GolfSwingPhasesEnum.TakeAway] = addressPhase;
            }

            if (startOfTakeAway != null && topOfSwing != null) {
                var takeAwayPhase = new TimeInterval(startOfTakeAway.Time, topOfSwing.Time);
                TakeAwayPhase = takeAwayPhase;
                Intervals[GolfSwingPhasesEnum.TakeAway] = takeAwayPhase;
            }

            if (topOfSwing != null && impact != null) {
                var downSwingPhase = new TimeInterval(topOfSwing.Time, impact.Time);
                DownSwingPhase = downSwingPhase;
                Intervals[GolfSwingPhasesEnum.DownSwing] = downSwingPhase;
            }

            if (impact != null) {
                // Follow-through has no closing bookmark, so it ends a fixed 0.5 s after impact:
                // impact at 2.0 s gives 2.0 to 2.5 s.
                var followThroughPhase = new TimeInterval(impact.Time, impact.Time + TimeSpan.FromSeconds(0.5));
                FollowThroughPhase = followThroughPhase;
                Intervals[GolfSwingPhasesEnum.FollowThrough] = followThroughPhase;
            }

            // This step must come after the follow-through step, because relax starts where
            // follow-through ends and lasts 1 s, which gives 2.5 to 3.5 s in the same example.
            // Without an impact bookmark neither phase exists.
            if (FollowThroughPhase.HasValue) {
                var relaxPhase = new TimeInterval(FollowThroughPhase.Value.End, FollowThroughPhase.Value.End + TimeSpan.FromSeconds(1));
                RelaxPhase = relaxPhase;
                Intervals[GolfSwingPhasesEnum.Relax] = relaxPhase;
            }

            // Copies the bookmark list's default flag unchanged.
            IsDefault = bookmarks.IsDefault;
        }

        public TimeInterval? AddressPhase { get; }

        public TimeInterval? TakeAwayPhase { get; }

        public TimeInterval? DownSwingPhase { get; }

        public TimeInterval? FollowThroughPhase { get; }

        public TimeInterval? RelaxPhase { get; }

        public bool IsDefault { get; }

        /// <summary>
        /// Prints only the phases that were built, then the entry count and each key with its
        /// interval, in the dictionary's enumeration order.
        /// </summary>
        public override string ToString() {
            var result = new StringBuilder();

            result.AppendLine("--- GolfSwingPhases instance ---");
            if (AddressPhase.HasValue)
                result.AppendLine($"Address phase: {AddressPhase.Value}");
            if (TakeAwayPhase.HasValue)
                result.AppendLine($"Take-away phase: {TakeAwayPhase.Value}");
            if (DownSwingPhase.HasValue)
                result.AppendLine($"FDown-swing phase: {DownSwingPhase.Value}");
            if (FollowThroughPhase.HasValue)
                result.AppendLine($"Follow-through phase: {FollowThroughPhase.Value}");
            if (RelaxPhase.HasValue)
                result.AppendLine($"Relax phase: {RelaxPhase.Value}");

            result.AppendLine($"# of Intervals: {Intervals.Count}");
            foreach ((var phase, var interval) in Intervals) {
                result.AppendLine($"Interval: {phase} - {interval}");
            }
            result.AppendLine("--- END GolfSwingPhases instance ---");

            return result.ToString();
        }
    }
}
