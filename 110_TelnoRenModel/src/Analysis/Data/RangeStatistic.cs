/*
 * Statistic covering a span from Start to End, carrying a TimeSpan-keyed float series as its
 * component. Start, End and the component are stored exactly as given.
 */
using System;
using System.Collections.Generic;
using TelnoRen.Model.Interfaces.Analysis.Data;

namespace TelnoRen.Model.Analysis.Data
{
    public sealed class RangeStatistic : BaseStatistic
    {
        public RangeStatistic(
            object result,
            AnalysisResultTypeEnum type,
            TimeSpan start,
            TimeSpan end,
            IDictionary<TimeSpan, float> component
        )
            : base(result, type)
        {
            this.Start = start;
            this.End = end;
            this.Component = component;
        }

        public TimeSpan Start { get; }
        public TimeSpan End { get; }
        public IDictionary<TimeSpan, float> Component { get; }
    }
}
