/*
 * Statistic tied to one point in time: besides the result and type passed to BaseStatistic, it
 * keeps the Index time and a time-keyed float series, both stored as given and exposed read-only.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;

namespace TelnoRen.Model.Analysis.KeyMetrics.Data
{
    public sealed class IndexedStatistic : BaseStatistic
    {
        public TimeSpan Index { get; }
        public IDictionary<TimeSpan, float> Component { get; }

        public IndexedStatistic(object result, AnalysisResultTypeEnum type, TimeSpan index,
            IDictionary<TimeSpan, float> component)
            : base(result, type)
        {
            Index = index;
            Component = component;
        }
    }
}
