// Stand-in for Vostok.Sys.Metrics.PerfCounters: opens performance counters by their English category and counter names,
// over System.Diagnostics.PerformanceCounter (which resolves English names on any system language).
using System;
using System.Diagnostics;

namespace Vostok.Sys.Metrics.PerfCounters
{
    public static class PerfMapper
    {
        /// <summary>
        /// Opens the counter <paramref name="counterName"/> of <paramref name="instance"/> in <paramref name="category"/>.
        /// Like a rate counter of Windows, the first Observe() of a rate counter returns 0; later ones the rate since the previous call.
        /// Throws PlatformNotSupportedException where Windows performance counters do not exist.
        /// </summary>
        public static IPerformanceCounter<double> FromEnglish(string category, string counterName, string instance = null)
        {
            if (category == null) throw new ArgumentNullException(nameof(category));
            if (counterName == null) throw new ArgumentNullException(nameof(counterName));
            var counter = instance == null
                ? new PerformanceCounter(category, counterName, true)
                : new PerformanceCounter(category, counterName, instance, true);
            return new Counter(counter);
        }

        private sealed class Counter : IPerformanceCounter<double>
        {
            private readonly PerformanceCounter _counter;

            public Counter(PerformanceCounter counter)
            {
                _counter = counter;
            }

            public double Observe() => _counter.NextValue();

            public void Dispose() => _counter.Dispose();
        }
    }
}
