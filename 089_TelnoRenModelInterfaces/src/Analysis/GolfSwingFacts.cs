/*
 * Describes a golf swing in two ways. GolfSwingFacts and IntervalFacts are plain holders for
 * tempo, rhythm and per-phase measurements. GolfSwingPhases turns the start of take away, top of
 * swing and impact bookmarks into a time interval for each swing phase. Each phase it can build is
 * exposed both as its own nullable property and as an entry in Intervals keyed by SwingPhases, so
 * a phase whose bookmarks are absent appears in neither.
 */
using System.Collections.Generic;
using System.Text;
using MelraLin.Utils.Types;
using UnitsNet;

namespace TelnoRen.Model.Interfaces.Analysis
{
    /// <summary>
    /// The basic info about a Golf Swing
    /// </summary>
    public class GolfSwingFacts
    {
        /// <summary>
        /// Values are stored as given; intervalFacts is kept by reference and is not checked for
        /// null.
        /// </summary>
        public GolfSwingFacts(System.TimeSpan tempo, Ratio rhythm, IDictionary<SwingPhases, IntervalFacts> intervalFacts)
        {
            Tempo = tempo;
            Rhythm = rhythm;
            IntervalFacts = intervalFacts;
        }

        public System.TimeSpan Tempo { get; }

        public Ratio Rhythm { get; }

        public IDictionary<SwingPhases, IntervalFacts> IntervalFacts { get; }
    }

    public class IntervalFacts
    {
        public IntervalFacts(double maxWeightDistributionLeft, double maxWeightDistributionRight, double maxWeightDistributionHeel, double maxWeightDistributionToe, UnitsNet.Force totalXShift, UnitsNet.Force totalYShift, double smoothness1, double smoothness2, double smoothness3)
        {
            MaxWeightDistributionLeft = maxWeightDistributionLeft;
            MaxWeightDistributionRight = maxWeightDistributionRight;
            MaxWeightDistributionHeel = maxWeightDistributionHeel;
            MaxWeightDistributionToe = maxWeightDistributionToe;
            TotalXShift = totalXShift;
            TotalYShift = totalYShift;
            Smoothness1 = smoothness1;
            Smoothness2 = smoothness2;
            Smoothness3 = smoothness3;
        }

        public double MaxWeightDistributionLeft { get; }
        public double MaxWeightDistributionRight { get; }
        public double MaxWeightDistributionHeel { get; }
        public double MaxWeightDistributionToe { get; }
        public Force TotalXShift { get; }
        public Force TotalYShift { get; }
        public double Smoothness1 { get; }
        public double Smoothness2 { get; }
        public double Smoothness3 { get; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // "#0" rounds to a whole number with at least one digit, so 62.6 prints as 63 and 0.4
            // as 0. This line ends with "\n", while the other lines use AppendLine.
            sb.AppendFormat("Max weight distr: Left({0}%) Right({1}%) Heel({2}%) Toe({3}%)\n",
                MaxWeightDistributionLeft.ToString("#0"),
                MaxWeightDistributionRight.ToString("#0"),
                MaxWeightDistributionHeel.ToString("#0"),
                MaxWeightDistributionToe.ToString("#0"));
            sb.AppendLine("Total X-shift: " + TotalXShift.ToString("#0.0"));
            sb.AppendLine("Total Y-shift: " + TotalYShift.ToString("#0.0"));
            sb.AppendLine("Smoothness #1: " + Smoothness1.ToString("#0.0"));
            sb.AppendLine("Smoothness #2: " + Smoothness2.ToString("#0.0"));
            sb.AppendLine("Smoothness #3: " + Smoothness3.ToString("#0.0"));

            return sb.ToString();
        }
    }

    public class GolfSwingPhases
    {
        /// <summary>
        /// Only the golf type IDs are searched here, so bookmarks built from the generic preset
        /// yield no phases, even though Bookmarks maps them to the same positions.
        /// </summary>
        public GolfSwingPhases(Bookmarks bookmarks)
        {
            // For example, take away at 1.0 s, top at 1.67 s and impact at 2.0 s give address 0 to
            // 1.0, take away 1.0 to 1.67, down swing 1.67 to 2.0, follow through 2.0 to 2.5 and
            // relax 2.5 to 3.5 s.
            var startOfTakeAway = bookmarks.TryGetBookmarkFromTypeID(BookmarkPresets.GolfSwing.Preset3Point.StartOfTakeAway.TypeID);
            var topOfSwing = bookmarks.TryGetBookmarkFromTypeID(BookmarkPresets.GolfSwing.Preset3Point.TopOfSwing.TypeID);
            var impact = bookmarks.TryGetBookmarkFromTypeID(BookmarkPresets.GolfSwing.Preset3Point.Impact.TypeID);

            if (startOfTakeAway != null)
            {
                // The address phase always starts at zero and ends at the start of the take away.
                var addressPhaseInterval = new TimeInterval(System.TimeSpan.Zero, startOfTakeAway.Time);

                AddressPhase = addressPhaseInterval;

                // Stored under the Address key.
                Intervals[SwingPhases.Address] = addressPhaseInterval;
            }
            if (startOfTakeAway != null && topOfSwing != null)
            {
                var takeAwayPhaseInterval = new TimeInterval(startOfTakeAway.Time, topOfSwing.Time);

                TakeAwayPhase = takeAwayPhaseInterval;

                Intervals[SwingPhases.TakeAway] = takeAwayPhaseInterval;
            }
            if (topOfSwing != null && impact != null)
            {
                var downSwingPhaseInterval = new TimeInterval(topOfSwing.Time, impact.Time);

                DownSwingPhase = downSwingPhaseInterval;

                Intervals[SwingPhases.DownSwing] = downSwingPhaseInterval;
            }
            if (impact != null)
            {
                // Follow through has a fixed length of half a second after impact, because no
                // later bookmark bounds it.
                var followThroughPhaseInterval = new TimeInterval(impact.Time, impact.Time + System.TimeSpan.FromSeconds(0.5));

                FollowThroughPhase = followThroughPhaseInterval;

                Intervals[SwingPhases.FollowThrough] = followThroughPhaseInterval;
            }
            // Relax depends on FollowThroughPhase, so this block must stay after the impact block;
            // relax lasts one second from the end of the follow through.
            if (FollowThroughPhase.HasValue)
            {
                var relaxPhaseInterval = new TimeInterval(FollowThroughPhase.Value.End, FollowThroughPhase.Value.End + System.TimeSpan.FromSeconds(1));

                RelaxPhase = relaxPhaseInterval;

                Intervals[SwingPhases.Relax] = relaxPhaseInterval;
            }

            // Taken from the bookmarks: true when every bookmark is a default one, or when there
            // are none.
            IsDefault = bookmarks.IsDefault;
        }

        public TimeInterval? AddressPhase { get; }
        public TimeInterval? TakeAwayPhase { get; }
        public TimeInterval? DownSwingPhase { get; }
        public TimeInterval? FollowThroughPhase { get; }
        public TimeInterval? RelaxPhase { get; }

        public bool IsDefault { get; }

        /// <summary>
        /// Initialised before the constructor body runs, so the constructor can fill it directly.
        /// </summary>
        public IDictionary<SwingPhases, TimeInterval> Intervals { get; } = new Dictionary<SwingPhases, TimeInterval>();

        /// <summary>
        /// Lists only the phases that are set, then every Intervals entry as a key and value pair.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("--- GolfSwingPhases instance ---");

            if (AddressPhase.HasValue)
            {
                sb.AppendLine(string.Format("Address phase: {0}", AddressPhase.Value));
            }

            if (TakeAwayPhase.HasValue)
            {
                sb.AppendLine(string.Format("Take-away phase: {0}", TakeAwayPhase.Value));
            }

            if (DownSwingPhase.HasValue)
            {
                sb.AppendLine(string.Format("FDown-swing phase: {0}", DownSwingPhase.Value));
            }

            if (FollowThroughPhase.HasValue)
            {
                sb.AppendLine(string.Format("Follow-through phase: {0}", FollowThroughPhase.Value));
            }

            if (RelaxPhase.HasValue)
            {
                sb.AppendLine(string.Format("Relax phase: {0}", RelaxPhase.Value));
            }

            sb.AppendLine(string.Format("# of Intervals: {0}", Intervals.Count));
            foreach (var kvp in Intervals)
            {
                sb.AppendLine(string.Format("Interval: {0} - {1}", kvp.Key, kvp.Value));
            }

            sb.AppendLine("--- END GolfSwingPhases instance ---");

            return sb.ToString();
        }
    }
}
