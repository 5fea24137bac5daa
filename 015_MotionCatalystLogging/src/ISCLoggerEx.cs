/*
 * Logs a start message, runs a task or action, then logs an end message with the elapsed time, all
 * at Debug level. Each message is built by passing a verb through the caller's handler.
 * GetDurationText picks milliseconds, seconds or a general time span depending on the size of the
 * duration.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using MelraLin.Logging;

namespace MotionCatalyst.Logging;

public static class ISCLoggerEx
{

    /// <summary>
    /// The continuation runs whether the task succeeds, faults or is cancelled, and the returned
    /// task completes as the original task did, so callers awaiting it see its exception.
    /// </summary>
    public static Task DebugTimedAsync(this ISCLogger logger, Task task,
        LogTimedHandler handler, string startVerb, string endVerb)
    {
        // The task may already be running when it is passed in, so the duration is measured from
        // this call, not from the task's own start.
        var start = DateTimeOffset.Now;

        logger.Debug($"{handler(startVerb)}...");

        return task.ContinueWith(t =>
        {
            string duration = GetDurationText(start);

            logger.Debug($"{handler(endVerb)} ({duration}).");

            return t;
        }).Unwrap();
    }

    public static void DebugTimedAsync(this ISCLogger logger, System.Action action,
        LogTimedHandler handler, string startVerb, string endVerb)
    {
        var start = DateTimeOffset.Now;

        logger.Debug($"{handler(startVerb)}...");

        action();

        string duration = GetDurationText(start);

        logger.Debug($"{handler(endVerb)} ({duration}).");
    }

    /// <summary>
    /// For example, 0.45 s gives "450 ms", 12.34 s gives "12.3 s", and 75 s falls through to the
    /// general TimeSpan format, giving "0:01:15".
    /// </summary>
    private static string GetDurationText(DateTimeOffset start)
    {
        TimeSpan duration = DateTimeOffset.Now - start;
        string durationText;
        if (duration < TimeSpan.FromSeconds(1))
        {
            durationText = duration.TotalMilliseconds.ToString("0") + " ms";
        }
        else if (duration < TimeSpan.FromMinutes(1))
        {
            durationText = duration.TotalSeconds.ToString("0.#") + " s";
        }
        else
        {
            durationText = duration.ToString(@"g");
        }
        return durationText;
    }
}
