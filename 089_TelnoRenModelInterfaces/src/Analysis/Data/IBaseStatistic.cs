using System;


namespace  TelnoRen.Model.Interfaces.Analysis.Data
{
	/// <summary>
	/// Represents a statistic that is generated during the analysis process.
	/// </summary>
	public interface IBaseStatistic
	{
		/// <summary>
		/// The type of the statistic.
		/// </summary>
		AnalysisResultTypeEnum Type { get; }
		/// <summary>
		/// Gets the result of the statistic in a specific type
		/// </summary>
		/// <typeparam name="TResult"></typeparam>
		/// <returns></returns>
		TResult GetResult<TResult>();
		/// <summary>
		/// Indicates whether the statistic can be displayed on results page
		/// </summary>
		/// <returns></returns>
		bool CanBeDisplayed();
	}
}
