/*
 * Holds a statistic computed between two points of interest on one data source, and hands Result
 * and Definition to BaseStatistic. Because First, Second and DataSource are redeclared as get-only
 * properties, a with expression cannot change them.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Locations;

using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Statistics;

public sealed record DeltaStatistic(
    IQuantity Result,
    IMetricDefinition Definition,
    IPointOfInterest First,
    IPointOfInterest Second,
    IMetricDataSource DataSource) : BaseStatistic(Result, Definition)
{
    public IPointOfInterest First { get;  } = First;
    public IPointOfInterest Second { get;  } = Second;
    public IMetricDataSource DataSource { get;  } = DataSource;
}
