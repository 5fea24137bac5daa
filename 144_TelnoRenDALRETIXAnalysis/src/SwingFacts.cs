/*
 * Holds the computed facts of one swing: scalar values, per-phase interval facts and four weight
 * distributions. The indexers on SwingFacts, SwingFactIntervals and IntervalFacts look up the
 * public field whose name equals the enum member's name. Each enum member therefore needs a field
 * of exactly that name, or GetField returns null and the access throws. Each Clone copies values
 * and clones nested objects, so the copy shares no mutable instance with its source.
 */
using System;
using System.Text;
using TelnoRen.DALRETIX.Common;

namespace TelnoRen.DALRETIX.Analysis
{
    public class SwingFacts
    {
        public Double this[SwingFactType factType] {
            get {
                var field = typeof(SwingFacts).GetField(Enum.GetName(typeof(SwingFactType), factType));
                // Converts to double, so int Tempo is also read this way. The TimeSpan field is
                // read and written in milliseconds; the setter converts to the field's type.
                var fieldValue = field.GetValue(this);
                return fieldValue is TimeSpan ? ((TimeSpan)fieldValue).TotalMilliseconds : Convert.ToDouble(fieldValue);
                }
            set {
                var field = typeof(SwingFacts).GetField(Enum.GetName(typeof(SwingFactType), factType));
                // Values for fields other than TimeSpan go through Convert.ChangeType. For the
                // Int32 Tempo this rounds to nearest with ties to even, so 2.5 becomes 2 and 3.5
                // becomes 4, and an out-of-range value throws OverflowException.
                field.SetValue(this, field.FieldType == typeof(TimeSpan) ? (object)TimeSpan.FromMilliseconds(value) : Convert.ChangeType(value, field.FieldType));
                }
            }

        /// <summary>
        /// Intervals starts non-null, but the four weight distributions start null.
        /// </summary>
        public SwingFacts() {
            this.Intervals = new SwingFactIntervals();
        }
        public Int32 Tempo;
        public Double Rhythm;
        public TimeSpan SpinKickDelay;

        public SwingFactIntervals Intervals;
        public WeightDistribution WeightFinal, WeightImpact, WeightTakeAway, WeightTopOfBackSwing;

        public SwingFacts Clone() {
            var clone = new SwingFacts()
            {
                Rhythm = this.Rhythm,
                Tempo = this.Tempo,
                SpinKickDelay = this.SpinKickDelay,
            };
            // If the source's Intervals is null, the clone keeps the empty instance its
            // constructor made rather than null. Null weight distributions stay null.
            if (this.Intervals != null) {
                clone.Intervals = this.Intervals.Clone();
                }
            if (this.WeightFinal != null) {
                clone.WeightFinal = this.WeightFinal.Clone();
                }
            if (this.WeightImpact != null) {
                clone.WeightImpact = this.WeightImpact.Clone();
                }
            if (this.WeightTakeAway != null) {
                clone.WeightTakeAway = this.WeightTakeAway.Clone();
                }
            if (this.WeightTopOfBackSwing != null) {
                clone.WeightTopOfBackSwing = this.WeightTopOfBackSwing.Clone();
                }
            return clone;
            }
        }

    /// <summary>
    /// Holds the interval facts for each swing phase, with one field per SwingPhases member.
    /// </summary>
    public class SwingFactIntervals
    {
        public IntervalFacts Address;
        public IntervalFacts TakeAway;
        public IntervalFacts DownSwing;
        public IntervalFacts FollowThrough;
        public IntervalFacts Relax;
        public IntervalFacts EntireSwing;
        public IntervalFacts EntireBackSwing;
        public IntervalFacts EntireFrontSwing;

        public IntervalFacts this[SwingPhases phase] {
            get {
                var field = typeof(SwingFactIntervals).GetField(Enum.GetName(typeof(SwingPhases), phase));
                return (IntervalFacts)field.GetValue(this);
                }
            set {
                var field = typeof(SwingFactIntervals).GetField(Enum.GetName(typeof(SwingPhases), phase));
                field.SetValue(this, value);
                }
            }

        public SwingFactIntervals Clone() {
            var retval = new SwingFactIntervals();
            // Copies each phase named in SwingPhases. Phases that are null in the source stay null
            // in the copy.
            foreach (SwingPhases factType in Enum.GetValues(typeof(SwingPhases))) {
                if (this[factType] != null)
                    retval[factType] = this[factType].Clone();
                }
            return retval;
            }
        }

    public class IntervalFacts
    {
        public double MaxWeightDistributionLeft;
        public double MaxWeightDistributionRight;
        public double MaxWeightDistributionHeel;
        public double MaxWeightDistributionToe;

        public double TotalXShift;
        public double TotalYShift;

        public double Smoothness1;
        public double Smoothness2;
        public double Smoothness3;

        /// <summary>
        /// The getter unboxes with a (double) cast, so every field named by IntervalFactType must
        /// be a double.
        /// </summary>
        public double this[IntervalFactType factType] {
            get {
                var field = typeof(IntervalFacts).GetField(Enum.GetName(typeof(IntervalFactType), factType));
                return (double)field.GetValue(this);
                }
            set {
                var field = typeof(IntervalFacts).GetField(Enum.GetName(typeof(IntervalFactType), factType));
                field.SetValue(this, value);
                }
            }

        /// <summary>
        /// Weight shares print as whole numbers and the other values with one decimal; for example,
        /// 47.6 prints as 48 and 1.26 as 1.3.
        /// </summary>
        public override string ToString() {
            var retval = new StringBuilder();
            retval.AppendFormat("Max weight distr: Left({0}%) Right({1}%) Heel({2}%) Toe({3}%)\n",
                                MaxWeightDistributionLeft.ToString("#0"),
                                MaxWeightDistributionRight.ToString("#0"),
                                MaxWeightDistributionHeel.ToString("#0"),
                                MaxWeightDistributionToe.ToString("#0"));
            retval.AppendLine("Total X-shift: " + TotalXShift.ToString("#0.0"));
            retval.AppendLine("Total Y-shift: " + TotalYShift.ToString("#0.0"));
            retval.AppendLine("Smoothness #1: " + Smoothness1.ToString("#0.0"));
            retval.AppendLine("Smoothness #2: " + Smoothness2.ToString("#0.0"));
            retval.AppendLine("Smoothness #3: " + Smoothness3.ToString("#0.0"));
            return retval.ToString();
            }

        public IntervalFacts Clone() {
            var retval = new IntervalFacts();
            // Copies only the fields named in IntervalFactType. Any field without an enum member
            // stays 0 in the copy.
            foreach (IntervalFactType factType in Enum.GetValues(typeof(IntervalFactType))) {
                retval[factType] = this[factType];
                }
            return retval;
            }
        }
}
