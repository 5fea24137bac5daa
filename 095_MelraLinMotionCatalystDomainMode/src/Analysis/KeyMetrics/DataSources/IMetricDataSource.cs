/*
 * A named, disposable data source whose value is pushed in with an optional error message.
 */
using System;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources
{
    public interface IMetricDataSource : IDisposable
    {
        string Name { get; }
        
        void UpdateDataSourceValue<TRes>(TRes value, string errorMessage = null);
    }
}
