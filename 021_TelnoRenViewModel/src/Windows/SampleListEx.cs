using System;
using System.Collections.Generic;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace TelnoRen.ViewModel.Windows
{
    /// <summary>
    /// Extends sample lists for the analysis window's graphs.
    /// </summary>
    internal static class SampleListEx
    {
        /// <summary>
        /// Thins time-ordered samples to at most <paramref name="frequency"/> per second: the first sample
        /// is kept, then each sample at least 1/frequency seconds after the last kept one.
        /// </summary>
        public static IEnumerable<T> Downsample<T>(this IReadOnlyList<T> samples, double frequency) where T : ITimeSample
        {
            ArgumentNullException.ThrowIfNull(samples);
            if (!(frequency > 0))
                throw new ArgumentOutOfRangeException(nameof(frequency), frequency, "The frequency must be positive.");
            return DownsampleIterator(samples, TimeSpan.FromSeconds(1 / frequency));
        }

        private static IEnumerable<T> DownsampleIterator<T>(IReadOnlyList<T> samples, TimeSpan minStep) where T : ITimeSample
        {
            TimeSpan? lastKept = null;
            foreach (var sample in samples)
            {
                if (lastKept is null || sample.Time - lastKept.Value >= minStep)
                {
                    lastKept = sample.Time;
                    yield return sample;
                }
            }
        }
    }
}
