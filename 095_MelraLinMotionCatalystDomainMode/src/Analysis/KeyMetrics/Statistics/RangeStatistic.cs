using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Locations;

using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Statistics;

/// <summary>
/// A result taken over the range between two points of interest. Index is the time of the chosen
/// sample within the range, or null when the result stands for the whole range.
/// </summary>
public sealed record RangeStatistic(
    IQuantity Result,
    IMetricDefinition Definition,
    IPointOfInterest Start,
    IPointOfInterest End,
    TimeSpan? Index,
    IMetricDataSource DataSource) : IndexedStatistic(Result, Definition, Index, DataSource)
{
    public IPointOfInterest Start { get;  } = Start;
    public IPointOfInterest End { get;  } = End;
}
