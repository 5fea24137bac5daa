/*
 * Holds computed golf swing results: a tempo time span, a rhythm ratio, and per-phase
 * IntervalFacts keyed by GolfSwingPhasesEnum. Both classes take every value through primary
 * constructors and expose it as a get-only property, so none can be reassigned after construction.
 * IntervalFacts can also render its values as multi-line text.
 */
using System.Text;
using UnitsNet;

namespace TelnoRen.Model.Interfaces.Analysis.Activities.GolfSwing {
    public sealed class GolfSwingFacts(
            TimeSpan tempo,
            Ratio rhythm,
            IDictionary<GolfSwingPhasesEnum, IntervalFacts> intervalFacts
        ) {

        public TimeSpan Tempo { get; } = tempo;

        public Ratio Rhythm { get; } = rhythm;

        /// <summary>
        /// Stores the caller's dictionary reference itself, so entries the caller adds or removes
        /// later also show up here.
        /// </summary>
        public IDictionary<GolfSwingPhasesEnum, IntervalFacts> IntervalFacts { get; } = intervalFacts;
    };

    public sealed class IntervalFacts(
            double maxWeightDistributionLeft,
            double maxWeightDistributionRight,
            double maxWeightDistributionHeel,
            double maxWeightDistributionToe,
            Force totalXShift,
            Force totalYShift,
            double smoothness1,
            double smoothness2,
            double smoothness3
        ) {

        public double MaxWeightDistributionLeft { get; } = maxWeightDistributionLeft;

        public double MaxWeightDistributionRight { get; } = maxWeightDistributionRight;

        public double MaxWeightDistributionHeel { get; } = maxWeightDistributionHeel;

        public double MaxWeightDistributionToe { get; } = maxWeightDistributionToe;

        public Force TotalXShift { get; } = totalXShift;

        public Force TotalYShift { get; } = totalYShift;

        public double Smoothness1 { get; } = smoothness1;

        public double Smoothness2 { get; } = smoothness2;

        public double Smoothness3 { get; } = smoothness3;

        public override string ToString() {
            // Builds the text line by line. The four weight distributions are rounded to whole
            // numbers by "#0" and followed by a literal percent sign, so 62.6 becomes "63%". The
            // two shifts and the three smoothness values then use "#0.0", so 3.14 becomes "3.1".
            StringBuilder result = new();

            result.AppendFormat(
                "Max weight distr: Left({0}%) Right({1}%) Heel({2}%) Toe({3}%)\n",
                MaxWeightDistributionLeft.ToString("#0"),
                MaxWeightDistributionRight.ToString("#0"),
                MaxWeightDistributionHeel.ToString("#0"),
                MaxWeightDistributionToe.ToString("#0"));

            result.AppendLine($"Total X-shift: {TotalXShift.ToString("#0.0")}");
            result.AppendLine($"Total Y-shift: {TotalYShift.ToString("#0.0")}");

            result.AppendLine($"Smoothness #1: {Smoothness1.ToString("#0.0")}");
            result.AppendLine($"Smoothness #2: {Smoothness2.ToString("#0.0")}");
            result.AppendLine($"Smoothness #3: {Smoothness3.ToString("#0.0")}");

            return result.ToString();
        }
    };
}
