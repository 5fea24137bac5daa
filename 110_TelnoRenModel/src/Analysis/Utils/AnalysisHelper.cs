/*
 * Builds one analysis entry per sample, each made from the sample and its two neighbours, so the
 * output lines up index for index with the input. The two end samples have no neighbour on one
 * side, so each reuses a copy of the nearest interior entry with its own value and time written
 * in.
 */
using System.Collections.Generic;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis.Utils;

public static class AnalysisHelper
{
    /// <summary>
    /// With fewer than three samples the loop adds nothing and the empty list is returned.
    /// </summary>
    public static IList<AnalyzeInfo1D> CalculateAnalysisData(IList<TimeSample<double>> data)
    {
        var list = new List<AnalyzeInfo1D>();
        for (int i = 1; i < data.Count - 1; i++)
        {
            TimeSample<double> previous = data[i - 1];
            TimeSample<double> current = data[i];
            TimeSample<double> next = data[i + 1];
            var item = new AnalyzeInfo1D(current, previous, next);
            list.Add(item);
        }
        if (list.Count == 0) return list;

        // For example, 5 samples give 3 interior entries, and the two cloned end entries bring the
        // count back to 5. Fields other than Element and Time keep whatever the clone of the
        // neighbouring entry holds.
        AnalyzeInfo1D first = list[0].Clone();
        AnalyzeInfo1D last = list[^1].Clone();
        first.Element = data[0].Data;
        last.Element = data[^1].Data;
        first.Time = data[0].Time;
        last.Time = data[^1].Time;
        list.Insert(0, first);
        list.Add(last);
        return list;
    }
}
