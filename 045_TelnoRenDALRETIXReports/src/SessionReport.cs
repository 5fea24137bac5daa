/*
 * Builds a summary of one session's swings from the per-take analyses. Create collects each take's
 * analysis and fills the report. Evaluate applies a pair of evaluator delegates to every
 * swing-level fact and to every interval fact of every phase; it is used once for averages and
 * once for the spread between the largest and smallest values. GetClosestTo uses the same per-fact
 * walk to pick, for each fact on its own, the take value nearest a reference. A session with no
 * analyses gets empty SwingFacts instead.
 */
namespace TelnoRen.DALRETIX.Reports
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using TelnoRen.DALRETIX.Analysis;
    using TelnoRen.DALRETIX.Common;
    using TelnoRen.Model.Analysis;
    using TelnoRen.Model.Interfaces;

    /// <summary>
    /// Computes one swing-level fact across all analyses; GetAverage and GetVariation bind to it by
    /// overload through method-group conversion.
    /// </summary>
    internal delegate double SwingFactEvaluator(
        IEnumerable<SwingAnalysis> analysisList,
        SwingFactType factType);

    internal delegate double SwingFactComparator(SwingComparatorData data, SwingFactType factType);

    internal delegate double SwingIntervalFactComparator(IntervalComparatorData data, IntervalFactType factType);

    /// <summary>
    /// Computes one interval fact for the phase carried in the data; the two-argument IntervalData
    /// overloads of GetAverage and GetVariation fit it.
    /// </summary>
    internal delegate double SwingIntervalFactEvaluator(IntervalData data, IntervalFactType factType);

    /// <summary>
    /// Bundles a reference, a phase and the analyses so the interval GetClosest overload takes a
    /// single argument plus the fact type.
    /// </summary>
    internal struct IntervalComparatorData
    {
        #region Fields

        internal SwingPhases phase;

        internal SwingFacts referenceFacts;

        internal IEnumerable<SwingAnalysis> takeAnalysises;

        #endregion
    }

    /// <summary>
    /// Bundles the analyses with one phase so an interval evaluator can read that phase's facts
    /// from every take.
    /// </summary>
    internal struct IntervalData
    {
        #region Fields

        internal SwingPhases phase;

        internal IEnumerable<SwingAnalysis> takeAnalysises;

        #endregion
    }

    /// <summary>
    /// Pairs the analyses with the reference facts for the swing-level GetClosest overload.
    /// </summary>
    internal struct SwingComparatorData
    {
        #region Fields

        internal SwingFacts referenceFacts;

        internal IEnumerable<SwingAnalysis> takeAnalysises;

        #endregion
    }

    /// <summary>
    /// Holds the computed summaries alongside the fixed goal and ideal values; it is only built
    /// through Create.
    /// </summary>
    public class SessionReport
    {
        #region Constructors and Destructors

        /// <summary>
        /// Goal and ideal start with identical values, and every phase receives the same interval
        /// limits, so a closest-to-goal and a closest-to-ideal search over the same takes yield the
        /// same picks.
        /// </summary>
        private SessionReport()
        {
            this.IdealFacts = new SwingFacts
                                  {
                                      Tempo = 1200, 
                                      Rhythm = 0.26, 
                                      SpinKickDelay = TimeSpan.Zero, 
                                  };

            this.GoalFacts = new SwingFacts
                                 {
                                     Tempo = 1200, 
                                     Rhythm = 0.26, 
                                     SpinKickDelay = TimeSpan.Zero, 
                                 };

            foreach (SwingPhases phase in Enum.GetValues(typeof(SwingPhases)))
            {
                this.GoalFacts.Intervals[phase] = new IntervalFacts
                                                      {
                                                          MaxWeightDistributionHeel = 80, 
                                                          MaxWeightDistributionLeft = 90, 
                                                          MaxWeightDistributionRight = 90, 
                                                          MaxWeightDistributionToe = 70, 
                                                          Smoothness1 = 0, 
                                                          Smoothness2 = 0, 
                                                          Smoothness3 = 0, 
                                                          TotalXShift = 1000, 
                                                          TotalYShift = 1000, 
                                                      };

                // The ideal phase limits are read from the goal entry just assigned, so both hold
                // the same interval values for that phase.
                this.IdealFacts.Intervals[phase] = this.GoalFacts.Intervals[phase];
            }
        }

        #endregion

        #region Public Properties

        public SwingFacts AverageFacts { get; private set; }

        public SwingFacts BestFactsVsGoal { get; private set; }

        public SwingFacts BestFactsVsIdeal { get; private set; }

        public SwingFacts VariationInFacts { get; private set; }

        public SwingFacts GoalFacts { get; private set; }

        public SwingFacts IdealFacts { get; private set; }

        #endregion

        #region Public Methods

        public static SessionReport Create(AnalysisModel analysisModel, ISession session)
        {
            var sessionReport = new SessionReport();

            IList<ITake> takes = session.Takes;

            // Takes whose analysis comes back null are dropped. ToList materialises the result so
            // the many later passes do not call GetAnalysis again.
            List<SwingAnalysis> analysisList = takes.Select(analysisModel.GetAnalysis).Where(analysis => analysis != null).ToList();

            // Averages divide by the count and the spread and closest searches start from sentinel
            // values, so an empty list is kept out of them.
            if (analysisList.Count > 0)
            {
                // The same method name is passed twice; the compiler picks the swing-level
                // overload for the first delegate and the IntervalData overload for the second.
                sessionReport.AverageFacts = Evaluate(
                    analysisList, GetAverage, GetAverage);

                sessionReport.VariationInFacts = Evaluate(
                    analysisList, GetVariation, GetVariation);

                sessionReport.BestFactsVsGoal = GetClosestTo(analysisList, sessionReport.GoalFacts);

                sessionReport.BestFactsVsIdeal = GetClosestTo(analysisList, sessionReport.IdealFacts);

                sessionReport.AverageFacts.WeightFinal = GetAverageWeightFinal(analysisList);

                sessionReport.AverageFacts.WeightImpact = GetAverageImpact(analysisList);

                sessionReport.AverageFacts.WeightTopOfBackSwing = GetAverageTopOfBackSwing(analysisList);

                sessionReport.AverageFacts.WeightTakeAway = GetAverageStartOfTakeAway(analysisList);

                sessionReport.GoalFacts = sessionReport.IdealFacts;
            }
            else
            {
                // With no analyses every summary is a default SwingFacts, so callers never see a
                // null summary.
                sessionReport.AverageFacts = new SwingFacts();

                sessionReport.VariationInFacts = new SwingFacts();

                sessionReport.BestFactsVsGoal = new SwingFacts();

                sessionReport.BestFactsVsIdeal = new SwingFacts();
            }

            return sessionReport;
        }

        private static WeightDistribution GetAverageStartOfTakeAway(IList<SwingAnalysis> analysises)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds one SwingFacts by asking the evaluators for every fact. The swing-level evaluator
        /// is called three times and the interval evaluator nine times per phase, and each call
        /// walks the whole analysis list.
        /// </summary>
        private static SwingFacts Evaluate(
            IEnumerable<SwingAnalysis> takeAnalysises, SwingFactEvaluator swingEvaluator, SwingIntervalFactEvaluator intervalEvaluator)
        {
            var takeFacts = new SwingFacts
                                {
                                    Tempo = Convert.ToInt32(swingEvaluator(takeAnalysises, SwingFactType.Tempo)), 
                                    Rhythm = swingEvaluator(takeAnalysises, SwingFactType.Rhythm), 
                                    SpinKickDelay =
                                        TimeSpan.FromMilliseconds(
                                            swingEvaluator(takeAnalysises, SwingFactType.SpinKickDelay))
                                };

            foreach (SwingPhases phase in Enum.GetValues(typeof(SwingPhases)))
            {
                // A fresh data value per phase carries the phase that the interval evaluators
                // index by.
                var data = new IntervalData { takeAnalysises = takeAnalysises, phase = phase };

                // A new IntervalFacts is stored before its fields are filled in.
                takeFacts.Intervals[phase] = new IntervalFacts();

                takeFacts.Intervals[phase].MaxWeightDistributionLeft = intervalEvaluator(
                    data, IntervalFactType.MaxWeightDistributionLeft);

                takeFacts.Intervals[phase].MaxWeightDistributionRight = intervalEvaluator(
                    data, IntervalFactType.MaxWeightDistributionRight);

                takeFacts.Intervals[phase].MaxWeightDistributionHeel = intervalEvaluator(
                    data, IntervalFactType.MaxWeightDistributionHeel);

                takeFacts.Intervals[phase].MaxWeightDistributionToe = intervalEvaluator(
                    data, IntervalFactType.MaxWeightDistributionToe);

                takeFacts.Intervals[phase].TotalXShift = intervalEvaluator(data, IntervalFactType.TotalXShift);

                takeFacts.Intervals[phase].TotalYShift = intervalEvaluator(data, IntervalFactType.TotalYShift);

                takeFacts.Intervals[phase].Smoothness1 = intervalEvaluator(data, IntervalFactType.Smoothness1);

                takeFacts.Intervals[phase].Smoothness2 = intervalEvaluator(data, IntervalFactType.Smoothness2);

                takeFacts.Intervals[phase].Smoothness3 = intervalEvaluator(data, IntervalFactType.Smoothness3);
            }

            return takeFacts;
        }

        /// <summary>
        /// Each fact is chosen on its own, so the result can combine, for example, the tempo of one
        /// take with the rhythm of another rather than describe any single take.
        /// </summary>
        private static SwingFacts GetClosestTo(
            IEnumerable<SwingAnalysis> takeAnalysises, SwingFacts referenceFacts)
        {
            var bestFacts = new SwingFacts();

            var swingComparatorData = new SwingComparatorData
                                          {
                                              takeAnalysises = takeAnalysises, 
                                              referenceFacts = referenceFacts, 
                                          };

            // The closest tempo comes back as a double and is rounded to an int, as in Evaluate.
            bestFacts.Tempo = Convert.ToInt32(GetClosest(swingComparatorData, SwingFactType.Tempo));

            bestFacts.Rhythm = GetClosest(swingComparatorData, SwingFactType.Rhythm);

            bestFacts.SpinKickDelay = TimeSpan.FromMilliseconds(
                GetClosest(swingComparatorData, SwingFactType.SpinKickDelay));

            // The reference interval is read for the same phase as the takes' intervals, so each
            // phase is matched against its own limits.
            foreach (SwingPhases phase in Enum.GetValues(typeof(SwingPhases)))
            {
                var intervalComparatorData = new IntervalComparatorData
                                                 {
                                                     takeAnalysises = takeAnalysises, 
                                                     referenceFacts = referenceFacts, 
                                                     phase = phase, 
                                                 };

                bestFacts.Intervals[phase] = new IntervalFacts();

                bestFacts.Intervals[phase].MaxWeightDistributionLeft = GetClosest(
                    intervalComparatorData, IntervalFactType.MaxWeightDistributionLeft);

                bestFacts.Intervals[phase].MaxWeightDistributionRight = GetClosest(
                    intervalComparatorData, IntervalFactType.MaxWeightDistributionRight);

                bestFacts.Intervals[phase].MaxWeightDistributionHeel = GetClosest(
                    intervalComparatorData, IntervalFactType.MaxWeightDistributionHeel);

                bestFacts.Intervals[phase].MaxWeightDistributionToe = GetClosest(
                    intervalComparatorData, IntervalFactType.MaxWeightDistributionToe);

                bestFacts.Intervals[phase].TotalXShift = GetClosest(
                    intervalComparatorData, IntervalFactType.TotalXShift);

                bestFacts.Intervals[phase].TotalYShift = GetClosest(
                    intervalComparatorData, IntervalFactType.TotalYShift);

                bestFacts.Intervals[phase].Smoothness1 = GetClosest(
                    intervalComparatorData, IntervalFactType.Smoothness1);

                bestFacts.Intervals[phase].Smoothness2 = GetClosest(
                    intervalComparatorData, IntervalFactType.Smoothness2);

                bestFacts.Intervals[phase].Smoothness3 = GetClosest(
                    intervalComparatorData, IntervalFactType.Smoothness3);
            }

            return bestFacts;
        }

        /// <summary>
        /// min starts at the lowest double and only grows, ending as the largest value; max starts
        /// at the highest and only shrinks, ending as the smallest. The result is their difference,
        /// for example values 3, 7 and 5 give 7 minus 3, which is 4.
        /// </summary>
        private static double GetVariation(IntervalData data, IntervalFactType factType)
        {
            IEnumerable<SwingAnalysis> takeAnalysises = data.takeAnalysises;
            SwingPhases phase = data.phase;

            var min = double.MinValue;
            var max = double.MaxValue;

            foreach (var analysisData in takeAnalysises)
            {
                min = Math.Max(min, analysisData.SwingFacts.Intervals[phase][factType]);
                max = Math.Min(max, analysisData.SwingFacts.Intervals[phase][factType]);
            }

            return min - max;
        }

        /// <summary>
        /// Same largest-minus-smallest spread as the interval overload, read from the swing-level
        /// facts; with values 0.24, 0.30 and 0.27 it returns 0.06.
        /// </summary>
        private static double GetVariation(IEnumerable<SwingAnalysis> analysisList, SwingFactType factType)
        {
            var min = double.MinValue;
            var max = double.MaxValue;

            foreach (var analysisData in analysisList)
            {
                min = Math.Max(min, analysisData.SwingFacts[factType]);
                max = Math.Min(max, analysisData.SwingFacts[factType]);
            }

            return min - max;
        }

        /// <summary>
        /// Starts from double.MinValue so the first take always wins the first comparison, since
        /// its distance to any real reference is far larger. With reference 1200 and tempos 1150,
        /// 1230, 1180 the pick moves 1150, then 1230 (30 is less than 50), then 1180 (20), and
        /// returns 1180.
        /// </summary>
        private static double GetClosest(SwingComparatorData data, SwingFactType factType)
        {
            var closest = double.MinValue;

            foreach (var analysis in data.takeAnalysises)
            {
                // The reference does not change between takes; it is read again on each pass.
                var reference = data.referenceFacts[factType];

                var current = analysis.SwingFacts[factType];

                closest = GetClosest(reference, closest, current);
            }

            return closest;
        }

        /// <summary>
        /// Same running search as the swing-level overload, but both the reference and each take's
        /// value come from the interval of data.phase.
        /// </summary>
        private static double GetClosest(IntervalComparatorData data, IntervalFactType factType)
        {
            var closest = double.MinValue;

            foreach (var analysis in data.takeAnalysises)
            {
                var reference = data.referenceFacts.Intervals[data.phase][factType];

                var current = analysis.SwingFacts.Intervals[data.phase][factType];

                closest = GetClosest(reference, closest, current);
            }

            return closest;
        }

        /// <summary>
        /// Sums the phase's value from every take and divides by the count; 0.24 and 0.28 give
        /// 0.26. With no takes this would be 0 divided by 0, which is NaN, so callers pass a
        /// non-empty list.
        /// </summary>
        private static double GetAverage(IntervalData data, IntervalFactType factType)
        {
            IEnumerable<SwingAnalysis> takeAnalysises = data.takeAnalysises;
            SwingPhases phase = data.phase;

            double average = 0;
            double count = 0;

            foreach (SwingAnalysis analysis in takeAnalysises)
            {
                average += analysis.SwingFacts.Intervals[phase][factType];

                count++;
            }

            return average / count;
        }

        /// <summary>
        /// Mean of one swing-level fact over all analyses; count is a double so the division is
        /// floating-point.
        /// </summary>
        private static double GetAverage(IEnumerable<SwingAnalysis> analysisList, SwingFactType factType)
        {
            double average = 0;
            double count = 0;

            foreach (SwingAnalysis analysis in analysisList)
            {
                average += analysis.SwingFacts[factType];

                count++;
            }

            return average / count;
        }

        private static WeightDistribution GetAverageWeightFinal(IList<SwingAnalysis> analysisList)
        {
            throw new NotSupportedException();
        }

        private static WeightDistribution GetAverageImpact(IList<SwingAnalysis> analysisList)
        {
            throw new NotSupportedException();
        }

        private static WeightDistribution GetAverageTopOfBackSwing(IList<SwingAnalysis> analysisList)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Keeps valueA only when it is strictly nearer; on a tie valueB is returned, so in the
        /// running searches a later take replaces an equally close earlier one.
        /// </summary>
        private static double GetClosest(double reference, double valueA, double valueB)
        {
            var diffA = Math.Abs(valueA - reference);
            var diffB = Math.Abs(valueB - reference);

            return diffA < diffB ? valueA : valueB;
        }

        private static long GetClosest(long reference, long valueA, long valueB)
        {
            var diffA = Math.Abs(valueA - reference);
            var diffB = Math.Abs(valueB - reference);

            return diffA < diffB ? valueA : valueB;
        }

        #endregion
    }
}
