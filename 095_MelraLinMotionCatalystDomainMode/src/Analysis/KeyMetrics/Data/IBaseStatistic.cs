/*
 * Contracts for computed metric results. IBaseStatistic ties a definition to a settable state and
 * gives typed or formatted results. IMetricTimeSample extends IMetricValue, a quantity, with the
 * time it belongs to.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data
{
   
    public interface IBaseStatistic
    {
        public IMetricDefinition Definition { get; }
        MetricState State { get; set; }
        TResult GetResult<TResult>();
        TResult TryGetResult<TResult>();
        string GetResultString(UnitSystemType unitSystem, string format = "s2");
        /// <summary>
        /// Adds a nullable body weight and a normalize flag; the format still defaults to "s2".
        /// </summary>
        string GetResultString(UnitSystemType unitSystem, Mass? bodyWeight, bool normalize, string format = "s2");
        
    }
    
    public interface IMetricTimeSample : IMetricValue
    {
        TimeSpan Time { get; }
    }    

    public interface IMetricValue
    {
        IQuantity Value { get; }        
    }
}
