/*
 * Statistic covering a span of time from Start to End, keeping a time-keyed float series alongside
 * the result and type held by BaseStatistic; all three are stored as given and exposed read-only.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;

namespace TelnoRen.Model.Analysis.KeyMetrics.Data
{
    public sealed class RangeStatistic : BaseStatistic
    {
        public TimeSpan Start { get; }
        public TimeSpan End { get; }
        public IDictionary<TimeSpan, float> Component { get; }

        public RangeStatistic(object result, AnalysisResultTypeEnum type, TimeSpan start, TimeSpan end, IDictionary<TimeSpan, float> component)
            : base(result, type)
        {
            Start = start;
            End = end;
            Component = component;
        }
    }
}
