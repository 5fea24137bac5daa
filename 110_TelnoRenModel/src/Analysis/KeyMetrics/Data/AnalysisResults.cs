/*
 * Collects analysis statistics keyed by result type and reads them back, and reads attribute flags
 * on result-type enum values. AnalysisResults stores each statistic under its own Type. The
 * extension methods build on GetResult: they fetch and cast the statistic, then pull its inner
 * value out with BaseStatistic.GetResult. The enum helpers use reflection to read
 * AnalysisResultTypeAttribute from the enum member.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Maybe;
using MotionCatalyst.Logging;
using UnitsNet;

namespace TelnoRen.Model.Analysis.KeyMetrics.Data
{
    public sealed class AnalysisResults : IAnalysisResults
    {
        /// <summary>
        /// Keyed by each statistic's own Type, so only one statistic per result type can be stored.
        /// </summary>
        private readonly Dictionary<AnalysisResultTypeEnum, IBaseStatistic> _results = new ResultDictionary<IBaseStatistic>();

        public IAnalysisParameters AnalysisParameters { get; }
        /// <summary>
        /// A new wrapper is built on every access; it is a live read-only view, so later additions
        /// show through it.
        /// </summary>
        public IReadOnlyDictionary<AnalysisResultTypeEnum, IBaseStatistic> AllResults => new ReadOnlyDictionary<AnalysisResultTypeEnum, IBaseStatistic>(_results);
        public string ResultCode { get; set; }

        public AnalysisResults(IAnalysisParameters parameters)
        {
            AnalysisParameters = parameters;
        }

        public bool HasResults()
        {
            return _results.Count > 0;
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when this Type is already stored; returning this
        /// allows chaining.
        /// </summary>
        public IAnalysisResults AddResult<T>(T result) where T : IBaseStatistic
        {
            _results.Add(result.Type, result);
            return this;
        }

        public IAnalysisResults AddResults<T>(IEnumerable<T> results) where T : IBaseStatistic
        {
            // If a duplicate Type throws partway, the items added before it stay stored.
            foreach (var item in results)
                _results.Add(item.Type, item);
            return this;
        }

        public Option<TStatistic> GetResult<TStatistic>(AnalysisResultTypeEnum type)
            where TStatistic : BaseStatistic
        {
            // The cast uses as, so a stored statistic of another class gives null instead of
            // throwing; an absent key logs a warning.
            return _results
                .TryGetValue(type)
                .Select(res => res as TStatistic)
                .ExecuteIfNone(() =>
                    Log.Analysis.Warn($"Failed to get statistic of type {type.ToString()}"));
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            foreach (var result in _results)
            {
                // One line per entry, in dictionary enumeration order, using each statistic's own
                // ToString.
                stringBuilder.AppendLine(result.Key + ": " + result.Value);
            }

            return stringBuilder.ToString();
        }
    }

    public static class AnalysisResultsExtensions
    {
        public static Option<TResult> GetResult<TStatistic, TResult>(this IAnalysisResults results,
            AnalysisResultTypeEnum type) where TStatistic : BaseStatistic
        {
            return results.GetResult<TStatistic>(type).Select(stat => stat.GetResult<TResult>());
        }

        public static Option<IDictionary<TimeSpan, TResult>> GetDictionaryResult<TStatistic, TResult>(
            this IAnalysisResults results, AnalysisResultTypeEnum type)
            where TStatistic : BaseStatistic
        {
            var tResult = results.GetResult<TStatistic, IDictionary<TimeSpan, TResult>>(type);
            return tResult;
        }
    }

    public static class AnalysisResultTypeExtensions
    {
        public static bool IsDualPlateResult(this AnalysisResultTypeEnum analysisResultTypeEnum)
        {
            var name = Enum.GetName(analysisResultTypeEnum);

            // Enum.GetName returns null for undeclared values such as a cast integer, which avoids
            // indexing an empty member array below.
            if (name == null) return false;

            var memInfo = analysisResultTypeEnum.GetType().GetMember(analysisResultTypeEnum.ToString());
            var attributes = memInfo[0].GetCustomAttribute<AnalysisResultTypeAttribute>();

            // Members without the attribute count as not dual-plate.
            return attributes?.IsDualPlateResult ?? false;
        }

        public static bool IsDisabled(this AnalysisResultTypeEnum analysisResultTypeEnum)
        {
            var name = Enum.GetName(analysisResultTypeEnum);

            // Same guard and lookup as IsDualPlateResult, reading Disabled instead.
            if (name == null) return false;

            var memInfo = analysisResultTypeEnum.GetType().GetMember(analysisResultTypeEnum.ToString());
            var attributes = memInfo[0].GetCustomAttribute<AnalysisResultTypeAttribute>();

            return attributes?.Disabled ?? false;
        }
    }
}
