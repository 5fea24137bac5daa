/*
 * Pairs a metric status kind with a description; the static helpers build the common states with
 * fixed or caller-supplied text.
 */
using DynamicData;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;

public enum MetricStateEnum
{
	/// <summary>
	/// As the zero value, Ready is the kind of a default MetricState, which BaseStatistic uses as
	/// its default.
	/// </summary>
	Ready, 
	NotInitialized,
	Warning,
	Error
}

public record struct MetricState(MetricStateEnum State, string Description = "")
{
	public static MetricState NotInitialized => new(MetricStateEnum.NotInitialized, "Metric not available");
	
	public static MetricState Ready => new(MetricStateEnum.Ready, "");

	public static MetricState Error(string description) => new(MetricStateEnum.Error, description);
	
	public static MetricState Warning(string description) => new(MetricStateEnum.Warning, description);
}
