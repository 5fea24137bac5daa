namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Calculations;

/// <summary>
/// Exception thrown when a metric calculation fails.
/// </summary>
public sealed class MetricCalculationException(string msg) : Exception(msg);
