/*
 * A named calculation that turns a metric definition, the locations it is measured at and its data
 * sources into statistics.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Json;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Locations;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Calculations
{
    public interface IMetricCalculation
    {
        public string Name { get; }

        /// <summary>
        /// Results come back as an IObservable of IBaseStatistic, so a caller must subscribe to
        /// receive them.
        /// </summary>
        public IObservable<IBaseStatistic> Calculate(IMetricDefinition metric, List<ILocation> locations, List<IMetricDataSource> dataSources);
    }
}
