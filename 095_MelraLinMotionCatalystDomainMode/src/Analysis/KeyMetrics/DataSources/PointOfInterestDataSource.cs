/*
 * Fixes the base data source to carry a read-only map from Guid keys to quantities, which
 * BasePointOfInterestCalculation looks up by a point's TypeID.
 */
using System;
using System.Collections.ObjectModel;
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources;

public sealed class PointOfInterestDataSource : BasicDataSource<ReadOnlyDictionary<Guid, IQuantity>>
{
	public PointOfInterestDataSource(
		string name,
		IObservable<DataSourceValue<ReadOnlyDictionary<Guid, IQuantity>>> poiToSampleDict) : 
		base(name, poiToSampleDict)
	{
	}
}
