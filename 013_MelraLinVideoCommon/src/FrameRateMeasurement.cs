/*
 * Turns a stream of frame timestamps into average frame times over a sliding window of the given
 * duration. Each subscription builds its own SumDiffList, so subscribers share no window state.
 * One overload takes timestamps one at a time and emits after each; the other adds every timestamp
 * of a batch, then emits once per batch.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

namespace MelraLin.Video.Common;

public static class FrameRateMeasurement
{
    public static IObservable<TimeSpan> CreateAvgFrameTime(TimeSpan duration, IObservable<IList<TimeSpan>> timeSpanObs)
    {
        return Observable.Create<TimeSpan>(o =>
        {
            var sumDiff = new SumDiffList();
            return timeSpanObs.Subscribe(v =>
            {
                foreach (var frameTime in v)
                {
                    sumDiff.Add(frameTime.Ticks);
                    // Drops the oldest values while the newest is more than duration past the
                    // oldest, but always keeps one. Example: duration 1 s with values 0, 0.4 and
                    // 0.8 s, then 1.2 s, drops the 0 s value.
                    while (frameTime.Ticks - sumDiff.Values.Oldest > duration.Ticks && sumDiff.Values.Count > 1)
                        sumDiff.RemoveOldest();
                }

                // Notify when we have at least 1 sample
                if (sumDiff.Diffs.Count > 0)
                {
                    // The mean of Diffs is truncated to whole ticks.
                    var avg = (long)sumDiff.Diffs.Average();
                    o.OnNext(TimeSpan.FromTicks(avg));
                }
            });
        });
    }

    public static IObservable<TimeSpan> CreateAvgFrameTime(TimeSpan duration, IObservable<TimeSpan> timeSpanObs)
    {
        return Observable.Create<TimeSpan>(o =>
        {
            var sumDiff = new SumDiffList();
            return timeSpanObs.Subscribe(sampleTime =>
            {
                sumDiff.Add(sampleTime.Ticks);
                while (sampleTime.Ticks - sumDiff.Values.Oldest > duration.Ticks && sumDiff.Values.Count > 1)
                    sumDiff.RemoveOldest();

                // Notify when we have at least 1 sample
                if (sumDiff.Diffs.Count > 0)
                {
                    var avg = (long)sumDiff.Diffs.Average();
                    o.OnNext(TimeSpan.FromTicks(avg));
                }
            });
        });
    }
}
