using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace MelraLin.Utils.Rx {
    public static class CountdownExtensions {
        /// <summary>
        /// Counts the span down: emits the time left at once and then every <paramref name="interval"/>,
        /// ending with TimeSpan.Zero and completing. E.g. 3 s by 1 s gives 3, 2, 1, 0 s; 2.5 s gives
        /// 2.5, 1.5, 0.5, 0 s; a zero or negative span gives only 0.
        /// </summary>
        public static IObservable<TimeSpan> Countdown(this TimeSpan duration, TimeSpan interval, IScheduler scheduler = null) {
            if (interval <= TimeSpan.Zero) {
                throw new ArgumentOutOfRangeException(nameof(interval));
            }
            long steps = duration <= TimeSpan.Zero ? 0 : (long)System.Math.Ceiling(duration.Ticks / (double)interval.Ticks);
            return Observable.Timer(TimeSpan.Zero, interval, scheduler ?? Scheduler.Default)
                .Take((int)steps + 1)
                .Select(i => i >= steps ? TimeSpan.Zero : duration - TimeSpan.FromTicks(interval.Ticks * i));
        }
    }
}
