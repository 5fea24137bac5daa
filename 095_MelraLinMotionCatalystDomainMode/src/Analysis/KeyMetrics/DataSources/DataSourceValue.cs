/*
 * Couples a possibly missing value with an error text that is empty when there is no error;
 * NotInstantiated marks a source with no value yet.
 */
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources;

public sealed record DataSourceValue<TResult>(TResult? Value, string ErrorDescription = "")
{
	public TResult? Value { get; init; } = Value;

	public string ErrorDescription { get; init; } = ErrorDescription;

	public static DataSourceValue<TResult> NotInstantiated => new (default, "Data source is not instantiated");
}
