/*
 * Suppresses repeats of an action within a cool-down, keyed by a string, and replaces each burst
 * with one summary call. DoThrottled keeps, in a static dictionary shared by all callers, the
 * timestamps of calls made since the key's last reset. From these it decides whether to run the
 * normal action, record a suppressed call, or run the throttled action. The LogThrottled overloads
 * wrap a log delegate and build a prefix that counts the suppressed duplicates.
 */
namespace TelnoRen.Services.Logging
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;

    public static class ThrottledLogHelper
    {
        private static readonly Dictionary<object, IList<DateTime>> KeyToThrottledTimestamps = new Dictionary<object, IList<DateTime>>();

        public delegate void LogAction(string message);

        public delegate void LogFormattableAction(FormattableString message);

        public delegate void ThrottledAction(int totalThrottledEntries, TimeSpan timeSinceFirstThrottledEntry);

        public static void DoThrottled(TimeSpan throttleCoolDown, string key, Action normalAction, ThrottledAction throttledAction)
        {
            var now = DateTime.Now;

            if (!KeyToThrottledTimestamps.TryGetValue(key, out var timestamps))
            {
                KeyToThrottledTimestamps[key] = new List<DateTime> { now };
                normalAction();
                return;
            }

            var timeSinceFirstThrottledEntry = now - timestamps.First();

            // A quiet gap longer than the cool-down since the latest call ends the burst, so the
            // call is logged normally and the list restarts at now.
            if (now - timestamps.Last() > throttleCoolDown)
            {
                normalAction();
                Reset(key, now);
                return;
            }

            // Otherwise, a burst that spans more than the cool-down is reported. With a 10s
            // cool-down and calls at 0, 3, 8 and 12s, the call at 12s sees three timestamps and
            // 12s elapsed, so it runs the throttled action with (3, 12s) and resets.
            if (timeSinceFirstThrottledEntry > throttleCoolDown)
            {
                throttledAction(timestamps.Count, timeSinceFirstThrottledEntry);
                Reset(key, now);
                return;
            }

            // Still inside the window, so the call is only recorded and nothing runs.
            timestamps.Add(now);
        }

        private static void Reset(string key, DateTime now)
        {
            var list = KeyToThrottledTimestamps[key];
            list.Clear();
            list.Add(now);
        }

        public static void LogThrottled(TimeSpan throttleCoolDown, LogAction logAction, StringIfNotFormattableStringAdapter message)
        {
            DoThrottled(throttleCoolDown, message.String, () => logAction(message.String), (count, duration) =>
            {
                // The first timestamp belongs to a call that was already logged, so count minus
                // one is the number suppressed; the example above gives "[Throttled 2 duplicates
                // last 12s] ".
                var throttled = $"[Throttled {count -1} duplicates last {duration.TotalSeconds:0.#}s] ";
                logAction($"{throttled}{message}");
            });
        }

        public static void LogThrottled(TimeSpan throttleCoolDown, LogFormattableAction logAction, FormattableString message)
        {
            // Keys on the formatted text, so the same template with different argument values is
            // throttled separately.
            DoThrottled(throttleCoolDown, message.ToString(), () => logAction(message), (count, duration) =>
            {
                var throttled = $"[Throttled {count -1} duplicates last {duration.TotalSeconds:0.#}s] ";
                logAction(FormattableStringFactory.Create("{0}{1}", throttled, message));
            });
        }

        public static void LogThrottled(TimeSpan throttleCoolDown, string key, LogFormattableAction logAction, FormattableString message)
        {
            // An explicit key lets messages with different text share one throttling window.
            DoThrottled(throttleCoolDown, key, () => logAction(message), (count, duration) =>
            {
                var throttled = $"[Throttled {count -1} duplicates last {duration.TotalSeconds:0.#}s] ";
                logAction(FormattableStringFactory.Create("{0}{1}", throttled, message));
            });
        }
    }
}
