/*
 * Collects analysis statistics keyed by AnalysisResultTypeEnum, together with the parameters the
 * analysis ran with and an optional result code. Statistics go in through AddResult or AddResults,
 * each of which returns the same instance so calls can be chained. They come out either through a
 * read-only view of the whole store or by type through GetResult.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Maybe;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Analysis.Data;

namespace TelnoRen.Model.Analysis.Data
{
    /// <summary>
    /// The results from running an analysis.
    /// </summary>
    public sealed class AnalysisResults : IAnalysisResults
    {
        private readonly IDictionary<AnalysisResultTypeEnum, IBaseStatistic> _results = new ResultDictionary<IBaseStatistic>();

        public AnalysisResults(IAnalysisParameters parameters)
        {
            this.AnalysisParameters = parameters;
        }

        /// <summary>
        /// Gets the analysis parameters that were used to start the analysis.
        /// </summary>
        public IAnalysisParameters AnalysisParameters { get; }

        /// <summary>
        /// Each read wraps the live dictionary rather than copying it, so statistics added later
        /// show up in a view returned earlier.
        /// </summary>
        public IReadOnlyDictionary<AnalysisResultTypeEnum, IBaseStatistic> AllResults 
            => new ReadOnlyDictionary<AnalysisResultTypeEnum, IBaseStatistic>(_results);

        public string? ResultCode { get; set; }

        /// <summary>
        /// Returns true if there were any results, or false if there were no results.
        /// </summary>
        public bool HasResults() => _results.Count > 0;

        public IAnalysisResults AddResult<T>(T result) where T : IBaseStatistic
        {
            // The store is a Dictionary, so Add throws ArgumentException when a statistic of the
            // same Type is already stored; each result type can be held once.
            _results.Add(result.Type, result);
            return this;
        }

        public IAnalysisResults AddResults<T>(IEnumerable<T> results) where T : IBaseStatistic
        {
            foreach (var result in results)
            {
                // If a later item repeats a type, the exception ends the loop and the items added
                // before it stay stored.
                _results.Add(result.Type, result);
            }
            return this;
        }

        public Option<TStatistic> GetResult<TStatistic>(AnalysisResultTypeEnum type) where TStatistic : BaseStatistic
        {
            // The warning is logged when the lookup ends as None, for instance when no statistic
            // was stored for this type.
            return _results.TryGetValue(type)
                           .Select(res => res as TStatistic)
                           .ExecuteIfNone(() =>
                               Log.Analysis.Warn($"Failed to get statistic of type {type}"));
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<AnalysisResultTypeEnum, IBaseStatistic> keyValuePair in _results)
            {
                sb.AppendLine($"{keyValuePair.Key}: {keyValuePair.Value}");
            }
            return sb.ToString();
        }
    }
}
