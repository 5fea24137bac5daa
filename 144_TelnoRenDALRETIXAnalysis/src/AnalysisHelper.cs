/*
 * Helpers for the analysis classes: cutting a time-ordered list of 2D samples down to a time
 * window, and turning time samples into AnalyzeInfo1D entries that each describe a point together
 * with its neighbours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelnoRen.Common;
using TelnoRen.Common.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.DALRETIX.Common;
using TelnoRen.Model.DataComputation.DataViews;
using MelraLin.Utils.Types;
using TimeInterval = TelnoRen.Common.TimeInterval;

namespace TelnoRen.DALRETIX.Analysis
{
    public static class AnalysisHelper
    {
        public static IList<AnalyzeInfo2D> GetInterval(IList<AnalyzeInfo2D> data, TimeInterval ival) {
            var retval = new List<AnalyzeInfo2D>();
            // Assumes ascending Time. Bounds are inclusive and the loop stops at the first later
            // sample, so times 0, 100, 200 and 300 ms with a 100–200 ms window give the 100 and
            // 200 ms samples.
            for (int z = 0; z < data.Count; z++) {
                TimeSpan time = data[z].Time;
                if (time >= ival.Start && time <= ival.End) {
                    retval.Add(data[z]);
                    }
                if (time > ival.End) {
                    break;
                    }
                }
            return retval;
            }

        public static IList<AnalyzeInfo1D> CalculateAnalysisData(IList<TimeSample<double>> data, SIUnitTypes unit) {
            var retval = new List<AnalyzeInfo1D>();
            // Needs at least three samples. With fewer, retval stays empty and retval[0] below
            // throws.
            for (int i = 1; i < data.Count -1; i++) {
                var prev = data[i - 1];
                var curr = data[i];
                var next = data[i + 1];

                var analyzeInfo = new AnalyzeInfo1D(curr, prev, next, unit);
                retval.Add(analyzeInfo);
                }

            // The two ends copy the nearest interior entry but take their own value and time, so
            // five samples still give five entries.
            var first = retval[0].Clone();
            var last = retval[retval.Count - 1].Clone();

            first.Element = new SIValue(data.First().Data, unit);
            last.Element = new SIValue(data.Last().Data, unit);
            first.Time = data.First().Time;
            last.Time = data.Last().Time;

            retval.Insert(0, first);
            retval.Add(last);

            return retval;
            }
        }
}
