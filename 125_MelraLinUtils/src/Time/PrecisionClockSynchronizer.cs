/*
 * Estimates the offset between two time sources by reading both repeatedly and averaging the
 * differences. Synchronize takes a fresh estimate after two discarded warmup reads. Resynchronize
 * falls back to Synchronize when a reset is requested or no offset is known yet. Otherwise it
 * re-samples without warmup, logs any change and replaces Diff.
 */
using System;
using System.Linq;
using MelraLin.Logging;
using MelraLin.Utils.Math;
using MelraLin.Utils.Types.Extensions;

namespace MelraLin.Utils.Time
{
    public class PrecisionClockSynchronizer
    {
        private static readonly ILog Logger = LogManager.GetLogger<PrecisionClockSynchronizer>();

        private readonly Func<TimeSpan> _systemClock;
        private readonly Func<TimeSpan> _cameraClock;

        public PrecisionClockSynchronizer(Func<TimeSpan> clockA, Func<TimeSpan> clockB)
        {
            _systemClock = clockA ?? throw new ArgumentNullException(nameof(clockA));
            _cameraClock = clockB ?? throw new ArgumentNullException(nameof(clockB));
        }

        public TimeSpan Diff { get; private set; }

        public void Synchronize(int samples = 10)
        {
            Diff = SampleNewDiff(_systemClock, _cameraClock, samples, true);
        }

        public void Resynchronize(int samples = 7, double lerpFactor = 0.25, bool reset = false)
        {
            // A measured offset of exactly zero also counts as not yet synchronized, so it
            // triggers a full Synchronize.
            if (reset || Diff.Equals(default(TimeSpan)))
            {
                Synchronize();
                return;
            }

            var updateDiff = SampleNewDiff(_systemClock, _cameraClock, samples, false);
            if (Diff != updateDiff) Logger.Debug($"Resynchronize(): Clock has drifted {Diff - updateDiff} ({Diff} {updateDiff})");
            Diff = updateDiff;
        }

        private TimeSpan SampleNewDiff(Func<TimeSpan> systemClock, Func<TimeSpan> cameraClock, int samples, bool withWarmup)
        {
            const int warmup = 2;
            var warmupAmount = withWarmup ? warmup : 0;
            var diffs = new System.Collections.Generic.List<TimeSpan>();
            // Synchronize Camera Clock
            for (var i = 0; i < warmupAmount + samples; ++i)
            {
                // Both clocks are read back to back, system first, so each sample pairs
                // near-simultaneous readings as system minus camera.
                var (fromSystem, fromCam) = (systemClock(), cameraClock()); // sample clocks
                var sysDiff = fromSystem - fromCam; // find diff
                diffs.Add(sysDiff); // store this sample diff
            }
            var filtered = diffs.Skip(warmupAmount);
            // Outlier rejection through PeircesCriterion applies only to 4 through 59 samples;
            // other counts are averaged unfiltered. For example, the default 10 samples from
            // Synchronize take 12 reads, skip the first 2 and filter the remaining 10.
            var precise = samples > 3 && samples < 60
                ? filtered.Select(v => v.TotalSeconds).PeircesCriterion().ToList()
                : filtered.Select(v => v.TotalSeconds).ToList();
            var diff = MathNet.Numerics.Statistics.Statistics.Mean(precise).s();
            Logger.Debug($"SynchronizeCameraClock(): Clock offset is {diff}, removed {(diffs.Count - precise.Count)} samples using Pierces Criterion");
            return diff;
        }
    }
}
