using System.Collections.Generic;
using MelraLin.Utils.Maybe;


namespace  TelnoRen.Model.Interfaces.Analysis.Data
{
	/// <summary>
	/// Represents a container of analysis results.
	/// </summary>
	public interface IAnalysisResults
	{
		/// <summary>
		/// A dictionary of analysis results, keyed by their <see cref="AnalysisResultTypeEnum"/> type.
		/// </summary>
		IReadOnlyDictionary<AnalysisResultTypeEnum, IBaseStatistic> AllResults { get; }
		/// <summary>
		/// A reference to the parameters used to generate these results.
		/// </summary>
		IAnalysisParameters AnalysisParameters { get; }
		/// <summary>
		/// A string of the results of the analysis.
		/// </summary>
		string ResultCode { get; set; }
		/// <summary>
		/// Adds a result to the collection.
		/// </summary>
		/// <param name="result"> The result to add.</param>
		IAnalysisResults AddResult<T>(T result) where T : IBaseStatistic;

		/// <summary>
		/// Adds several results at once. Like AddResult, it returns the collection so calls can be
		/// chained.
		/// </summary>
		IAnalysisResults AddResults<T>(IEnumerable<T> results) where T : IBaseStatistic;

		/// <summary>
		/// Gets a result of a specific type from the currently loaded results.
		/// </summary>
		/// <param name="type"> The type of analysis result to retrieve.</param>
		Option<TStatistic> GetResult<TStatistic>(AnalysisResultTypeEnum type) where TStatistic : BaseStatistic;

		/// <summary>
		/// Reports whether any result has been added. Callers can use it to tell an empty run apart
		/// from one with data.
		/// </summary>
		bool HasResults();
	}
}
