/*
 * Logs a debug message before and after a piece of work, and adds the elapsed time to the closing
 * message. The Task overload attaches a continuation and returns the same task at once. The Action
 * overload runs the work inline. Both build their text by passing the start or end verb to the
 * handler, and both time the work with GetDurationText.
 */
using System;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace TelnoRen.Services.Logging
{
    public static class ISCLoggerEx
    {
        public static Task
            DebugTimedAsync(this ISCLogger logger,
                Task task,
                LogTimedHandler handler,
                string startVerb, string endVerb)
        {
            var start = DateTimeOffset.Now;
            logger.Debug($"{handler(startVerb)}...");
            // ContinueWith is given no options, so the end message is written whether the task
            // succeeds, faults or is cancelled.
            task.ContinueWith(t =>
            {
                var duration = GetDurationText(start);
                logger.Debug($"{handler(endVerb)} ({duration}).");
            });
            return task;
        }

        public static void
            DebugTimedAsync(this ISCLogger logger,
                Action action,
                LogTimedHandler handler,
                string startVerb, string endVerb)
        {
            var start = DateTimeOffset.Now;
            logger.Debug($"{handler(startVerb)}...");
            action();
            var duration = GetDurationText(start);
            logger.Debug($"{handler(endVerb)} ({duration}).");
        }

        private static string GetDurationText(DateTimeOffset start)
        {
            var duration = DateTimeOffset.Now - start;
            string durationText;
            // Example: 0.4 s gives "400 ms", 12.34 s gives "12.3 s", and 90 s falls through to the
            // "g" TimeSpan format.
            if (duration < TimeSpan.FromSeconds(1.0))
                durationText = duration.TotalMilliseconds.ToString("0") + " ms";
            else if (duration < TimeSpan.FromMinutes(1.0))
                durationText = duration.TotalSeconds.ToString("0.#") + " s";
            else
                durationText = duration.ToString("g");
            return durationText;
        }
    }
}
