using System;
using System.Collections.Generic;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Utilities;

namespace TelnoRen.ViewModel.Windows
{
    /// <summary>
    /// Extends sample lists for the analysis window's graphs.
    /// </summary>
    internal static class SampleListEx
    {
        /// <summary>
        /// Thins time-ordered samples to at most <paramref name="frequency"/> per second through
        /// <see cref="TimeSampleUtils.DownSampleBySkip{TSample}"/>: one sample per 1/frequency-second bucket,
        /// the one nearest the bucket centre, retimed to that centre.
        /// </summary>
        public static IEnumerable<T> Downsample<T>(this IReadOnlyList<T> samples, double frequency) where T : ITimeSample<T>
        {
            ArgumentNullException.ThrowIfNull(samples);
            if (!(frequency > 0))
                throw new ArgumentOutOfRangeException(nameof(frequency), frequency, "The frequency must be positive.");
            return TimeSampleUtils.DownSampleBySkip(samples, frequency);
        }
    }
}
