/*
 * Fixes the base data source to carry a single quantity, with no added behavior.
 */
using System;
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources;

public sealed class QuantityDataSource : BasicDataSource<IQuantity>
{
	public QuantityDataSource(string name, IObservable<DataSourceValue<IQuantity>> valueObservable) : 
		base(name, valueObservable)
	{
	}
}
