/*
 * Suppresses repeats of the same log message within a cool-down window and later reports how many
 * were held back. DoThrottled keeps a per-key first time, last time and count in a process-wide
 * static dictionary. For each call it decides whether to run the normal action, do nothing, or run
 * the summary action. The LogThrottled overloads supply the key and build the '[Throttled n
 * duplicates ...]' prefix.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace MotionCatalyst.Logging
{
    public static class ThrottledLogHelper
    {
        public delegate void LogAction(string message);
        public delegate void LogFormattableAction(FormattableString message);
        /// <summary>
        /// Receives the stored count, which includes the first, normally logged call, and the time
        /// since that call.
        /// </summary>
        public delegate void ThrottledAction(int totalThrottledEntries, TimeSpan timeSinceFirstThrottledEntry);

        public static void DoThrottled(TimeSpan throttleCoolDown, string key, Action normalAction, ThrottledAction throttledAction)
        {
            // Local clock time. The comparisons below are strict, so a gap exactly equal to the
            // cool-down counts as a repeat.
            var now = DateTime.Now;

            if (!KeyToThrottleState.TryGetValue(key, out var ts))
            {
                KeyToThrottleState[key] = new ThrottleState
                {
                    First = now,
                    Last = now,
                    Count = 1
                };
                normalAction();
                return;
            }

            var sinceFirst = now - ts.First;

            // Quiet for longer than the cool-down since the last call, so log normally and start a
            // new window. Repeats counted in the old window are not reported.
            if (now - ts.Last > throttleCoolDown)
            {
                normalAction();
                KeyToThrottleState[key] = new ThrottleState
                {
                    First = now,
                    Last = now,
                    Count = 1
                };
            }
            else
            {
                // With a 5 s cool-down and calls at 0, 1, 2, 3, 4 and 6 s, the first call logs and
                // the next four only raise Count to 5. At 6 s the gap is 2 s but 6 s have passed
                // since First, so throttledAction gets (5, 6 s).
                if (sinceFirst > throttleCoolDown)
                {
                    throttledAction(ts.Count, sinceFirst);
                    KeyToThrottleState[key] = new ThrottleState
                    {
                        First = now,
                        Last = now,
                        Count = 1
                    };
                }
                else
                {
                    // ThrottleState is a value type, so a new struct replaces the entry instead of
                    // being changed in place.
                    KeyToThrottleState[key] = new ThrottleState
                    {
                        First = ts.First,
                        Last = now,
                        Count = ts.Count + 1
                    };
                }
            }
        }

        /// <summary>
        /// Throttled logging for plain string messages.
        /// </summary>
        public static void LogThrottled(TimeSpan throttleCoolDown, LogAction logAction, StringIfNotFormattableStringAdapter message)
        {
            DoThrottled(
                throttleCoolDown,
                message.String,  // Key is the string representation
                () => logAction(message.String),
                (count, duration) =>
                {
                    // count - 1 leaves out the first call, which was already logged. '0.#' prints
                    // 12.5 s as '12.5' and 6.04 s as '6'.
                    var throttledMessage = $"[Throttled {count - 1} duplicates last {duration.TotalSeconds:0.#}s] ";
                    logAction($"{throttledMessage}{message}");
                }
            );
        }

        /// <summary>
        /// Throttled logging for FormattableString that preserves structured logging.
        /// </summary>
        public static void LogThrottled(TimeSpan throttleCoolDown, LogFormattableAction logAction, FormattableString message)
        {
            DoThrottled(
                throttleCoolDown,
                message.ToString(),  // Key is the rendered string
                () => logAction(message),
                (count, duration) =>
                {
                    // Format '{0}{1}' takes the prefix and the original FormattableString as its
                    // two arguments, so the summary renders as the prefix followed by the original
                    // text.
                    var throttledMessage = $"[Throttled {count - 1} duplicates last {duration.TotalSeconds:0.#}s] ";
                    // Prepend throttled message using FormattableStringFactory
                    logAction(FormattableStringFactory.Create("{0}{1}", throttledMessage, message));
                }
            );
        }

        /// <summary>
        /// Throttled logging with custom key for scenarios where FormattableString rendering should not be part of the key.
        /// </summary>
        public static void LogThrottled(TimeSpan throttleCoolDown, string key, LogFormattableAction logAction, FormattableString message)
        {
            // A caller-chosen key lets messages with differing rendered values share one window;
            // the summary shows only the current message.
            DoThrottled(
                throttleCoolDown,
                key,
                () => logAction(message),
                (count, duration) =>
                {
                    var throttledMessage = $"[Throttled {count - 1} duplicates last {duration.TotalSeconds:0.#}s] ";
                    // Prepend throttled message using FormattableStringFactory
                    logAction(FormattableStringFactory.Create("{0}{1}", throttledMessage, message));
                }
            );
        }
        static readonly ConcurrentDictionary<object, ThrottleState> KeyToThrottleState = new ConcurrentDictionary<object, ThrottleState>();

        private struct ThrottleState
        {
            public DateTime First;
            public DateTime Last;
            public int Count;
        }
    }
}
