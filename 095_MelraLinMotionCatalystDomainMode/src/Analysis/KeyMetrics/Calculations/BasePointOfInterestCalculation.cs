using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Locations;
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Calculations;

/// <summary>
/// An extension to <see cref="IMetricCalculation"/> that aids in retrieving known data sources of POI data.
/// </summary>
public abstract class BasePointOfInterestCalculation : IMetricCalculation
{
	public abstract string Name { get; }

	/// <summary>
	/// Returns an observable so results can be recomputed as the data sources push new values.
	/// </summary>
	public abstract IObservable<IBaseStatistic> Calculate(
		IMetricDefinition metric,
		List<ILocation> locations,
		List<IMetricDataSource> dataSources);

	/// <summary>
	/// Returns null when there is no source or the POI's type ID is absent, instead of throwing.
	/// </summary>
	protected static IQuantity? GetValueAt(
		ReadOnlyDictionary<Guid, IQuantity>? poiSource,
		IPointOfInterest poi)
	{
		//Graceful error handling if POI was filtered before request to list of POI's
		return poiSource?.GetValueOrDefault(poi.TypeID);
	}
	
	protected static IQuantity? GetValueAt(
		TimeSampleCollection? timeSeries,
		IPointOfInterest poi)
	{
		// Looks up at the POI's default time relative to the trigger; nearest-sample rules apply
		// when no sample matches exactly.
		return timeSeries?.GetValueAt(poi.DefaultTimeRelativeToTrigger);
	}
}
