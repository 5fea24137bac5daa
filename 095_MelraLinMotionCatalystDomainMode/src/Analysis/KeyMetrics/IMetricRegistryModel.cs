/*
 * Registry of metric definitions and calculations held in DynamicData observable caches keyed by
 * string. Lookups run by id or calculation name, or filter definitions by predicate, category,
 * provider or activity.
 */
using DynamicData;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Calculations;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics
{
    public interface IMetricRegistryModel
    {
        IObservableCache<IMetricDefinition, string> Definitions { get; }
        IObservableCache<IMetricCalculation, string> Calculations { get; }
        
        IMetricDefinition GetDefinition(string metricId);
        IMetricCalculation GetCalculation(string metricCalculation);

        IReadOnlyCollection<IMetricDefinition> GetDefinitionsByFilter(Func<IMetricDefinition, bool> filter);
        IReadOnlyCollection<IMetricDefinition> GetDefinitionsByCategory(MetricCategoryEnum category);
        IReadOnlyCollection<IMetricDefinition> GetDefinitionsByProvider(string providerName);
        IReadOnlyCollection<IMetricDefinition> GetDefinitionsByActivity(ActivityEnum activity);

        /// <summary>
        /// An awaitable task for the end of initialization; callers await it before using the
        /// caches and lookups above.
        /// </summary>
        Task WaitForInitializationAsync();
    }
}
