// Stand-in for Vostok.Sys.Metrics.PerfCounters: a Windows performance counter that is read by Observe().
using System;

namespace Vostok.Sys.Metrics.PerfCounters
{
    public interface IPerformanceCounter<out T> : IDisposable
    {
        /// <summary>Reads the counter's current value.</summary>
        T Observe();
    }
}
