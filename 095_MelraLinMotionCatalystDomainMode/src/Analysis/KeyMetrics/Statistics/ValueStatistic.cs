using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;

using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Statistics;

/// <summary>
/// A single value passed on as it is, with no location or time attached.
/// </summary>
public sealed record ValueStatistic(
    IQuantity Result,
    IMetricDefinition Definition) : BaseStatistic(Result, Definition);
