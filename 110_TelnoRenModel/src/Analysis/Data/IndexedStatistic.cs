/*
 * Statistic tied to a single TimeSpan index, carrying a TimeSpan-keyed float series as its
 * component alongside the result and type passed to BaseStatistic.
 */
using System;
using System.Collections.Generic;
using TelnoRen.Model.Interfaces.Analysis.Data;

namespace TelnoRen.Model.Analysis.Data
{
    public sealed class IndexedStatistic : BaseStatistic
    {
        public IndexedStatistic(
            object result,
            AnalysisResultTypeEnum type,
            TimeSpan index,
            IDictionary<TimeSpan, float> component
        )
            : base(result, type)
        {
            this.Index = index;
            this.Component = component;
        }

        public TimeSpan Index { get; }
        public IDictionary<TimeSpan, float> Component { get; }
    }
}
