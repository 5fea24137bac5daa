/*
 * Dictionary from result type to statistic, restricted to IBaseStatistic values; it adds no
 * members, so every behaviour is Dictionary's.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;

namespace TelnoRen.Model.Analysis.KeyMetrics.Data
{
    public sealed class ResultDictionary<T> : Dictionary<AnalysisResultTypeEnum, T> where T : IBaseStatistic
    {
    }
}
