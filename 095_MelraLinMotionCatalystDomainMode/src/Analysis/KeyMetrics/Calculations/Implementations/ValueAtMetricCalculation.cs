/*
 * Reads the value of a metric either directly or at a point of interest. With no locations, each
 * value of a QuantityDataSource is passed through as a ValueStatistic. With one IPointOfInterest
 * location, each emitted time series or point-of-interest dictionary is sampled with the inherited
 * GetValueAt and wrapped in an IndexedStatistic at the point's default time. Invalid definitions
 * throw when Calculate is called, while error descriptions on emitted values become error
 * statistics.
 */
using System.Reactive.Linq;

using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Locations;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Statistics;
using UnitsNet;
using UnitsNet.NumberExtensions;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Calculations.Implementations {

  public sealed class ValueAtMetricCalculation : BasePointOfInterestCalculation
  {
    public override string Name => "ValueAt";

    public override IObservable<IBaseStatistic> Calculate(
      IMetricDefinition metric, 
      List<ILocation> locations, 
      List<IMetricDataSource> dataSources)
    {
      if (dataSources.Count != 1)
      {
        throw new MetricCalculationException($"Illegal metric definition found.  Expected 1 data source but got {dataSources.Count}.");
      }

      var dataSource = dataSources[0];

      // The zero-location case is handled before the single-location check, so a plain quantity
      // source is not rejected.
      if (locations.Count == 0)
      {
        if (dataSource is QuantityDataSource quantitySource)
        {
          return quantitySource
            .ValueObservable
            .Select(v => string.IsNullOrEmpty(v.ErrorDescription) 
              ? (IBaseStatistic)new ValueStatistic(v.Value!, metric) 
              : new BaseStatistic(null, metric, MetricState.Error(v.ErrorDescription!)));
        }
        else
        {
          throw new MetricCalculationException($"Illegal metric definition found. Unexpected data source type for definition with 0 locations.");
        }
      }

      if (locations.Count != 1)
      {
        throw new MetricCalculationException($"Illegal metric definition found. Expected 1 location but got {locations.Count}.");
      }

      var loc = locations[0];
      var poi = loc as IPointOfInterest;
      if (poi == null)
      {
        throw new MetricCalculationException("Illegal metric definition found. Location needs to be a point.");
      }

      // Both lambdas below capture this local, and each emitted value overwrites it.
      IQuantity? calculatedValue = null;
      if (dataSource is TimeSeriesDataSource timeSeriesSource)
      {
        return timeSeriesSource
          .ValueObservable
          .Select(ts =>
          {
            if (!string.IsNullOrEmpty(ts.ErrorDescription))
            {
              return new BaseStatistic(null, metric, MetricState.Error(ts.ErrorDescription));
            }

            calculatedValue = GetValueAt(ts.Value!, poi);
            return new IndexedStatistic(calculatedValue, metric, poi.DefaultTimeRelativeToTrigger, timeSeriesSource); 
          });
      }
      else if (dataSource is PointOfInterestDataSource bmarkSource)
      {
        return bmarkSource
          .ValueObservable
          .Select(dict =>
          {
            if (!string.IsNullOrEmpty(dict.ErrorDescription))
            {
              return new BaseStatistic(null, metric, MetricState.Error(dict.ErrorDescription));
            }

            calculatedValue = GetValueAt(dict.Value!, poi);
            // A null from GetValueAt becomes an error statistic asking that bookmarks be set, not
            // an indexed statistic.
            if (calculatedValue is not null)
            {
              return new IndexedStatistic(calculatedValue, metric, poi.DefaultTimeRelativeToTrigger, bmarkSource);
            }
            else
            {
              return new BaseStatistic(null, metric, MetricState.Error("Missing data required to calculate metric. Please make sure bookmarks are set"));
            }
          });
      }
      else
      {
        throw new MetricCalculationException($"Illegal metric definition found. Unexpected data source: {dataSource}.");
      }
    }
  }
}
