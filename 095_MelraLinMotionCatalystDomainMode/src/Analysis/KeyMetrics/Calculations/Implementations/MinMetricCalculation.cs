/*
 * Produces the minimum statistic of a time series metric. It hands Enumerable.MinBy to the
 * inherited CreateIndexFunction and lets the inherited GetMetric apply that function to the given
 * metric, locations and data sources.
 */
using System.Reactive.Linq;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Locations;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Statistics;
using MelraLin.Utils.Extensions;
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Calculations.Implementations;

public sealed class MinMetricCalculation : BaseTimeSeriesCalculation
{
    public override string Name => "Min";

    public override IObservable<IBaseStatistic> Calculate(
        IMetricDefinition metric,
        List<ILocation> locations,
        List<IMetricDataSource> dataSources)
    {
        return GetMetric(metric, locations, dataSources, CreateIndexFunction(Enumerable.MinBy));
    }
}
