/*
 * Read-only description of one key metric. It holds an id, name and description, and its
 * categories. It lists the location names and serializable data sources it needs and the name of
 * its calculation and method. It also gives a disabled flag, the activities it applies to, metric
 * and imperial units, value ranges, and whether body-weight normalization is supported.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Json;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Locations;
using System.Collections.Generic;
using System.Reactive;
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics
{
    public interface IMetricDefinition
    {
        public string Id { get; }        
        public string Name { get; }
        public string Description { get; }
        public IReadOnlyList<MetricCategoryEnum> Categories { get; }
        public IReadOnlyList<string> Locations { get; }
        public IReadOnlyList<SerializableMetricDataSource> DataSources { get; }
        public string MetricCalculation { get; }
        public string Method { get; }
        public bool IsDisabled { get; }
        public IReadOnlyList<ActivityEnum> ApplicableActivities { get; }
        public UnitInfo MetricUnit { get; }
        public UnitInfo ImperialUnit { get; }
        public IReadOnlyList<ValueRange> ValueRanges { get; }
        public bool SupportsBodyWeightNormalization { get; }
    }
}
