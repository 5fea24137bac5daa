/*
 * Holds a statistic taken at one time Index on a data source, and Index may be null. Its get-only
 * properties cannot be reassigned by a with expression.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources;

using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Statistics;

public record IndexedStatistic(
    IQuantity Result,
    IMetricDefinition Definition,
    TimeSpan? Index,
    IMetricDataSource DataSource) : BaseStatistic(Result, Definition)
{
    public TimeSpan? Index { get;  } = Index;
    public IMetricDataSource DataSource { get;  } = DataSource;
}
