/*
 * Shortcuts on IAnalysisResults that fetch a statistic by type and then pull out its payload as
 * TResult through the statistic's own GetResult. GetDictionaryResult is the same call with TResult
 * fixed to a TimeSpan-keyed dictionary.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using MelraLin.Utils.Maybe;
using TelnoRen.Model.Interfaces.Analysis.Data;

namespace TelnoRen.Model.Analysis.Data
{
    public static class AnalysisResultsExtensions
    {
        public static Option<TResult> GetResult<TStatistic, TResult>(this IAnalysisResults results, AnalysisResultTypeEnum type) where TStatistic : BaseStatistic =>
            results.GetResult<TStatistic>(type).Select(stat => stat.GetResult<TResult>());
        
        public static Option<IDictionary<TimeSpan, TResult>> GetDictionaryResult<TStatistic, TResult>(this IAnalysisResults results, AnalysisResultTypeEnum type) where TStatistic : BaseStatistic =>
            results.GetResult<TStatistic, IDictionary<TimeSpan, TResult>>(type);
    }
}
