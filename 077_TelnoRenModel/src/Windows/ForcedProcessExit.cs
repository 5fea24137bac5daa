using System;
using System.Globalization;
using System.Threading;
using MotionCatalyst.Logging;
using Sentry;

namespace TelnoRen.Model.Windows;

/// <summary>
/// Ends a hung process as a last resort. It arms a backstop in case the exit itself hangs, logs the reason,
/// flushes the error reports and then terminates the process.
/// </summary>
/// <remarks>
/// <see cref="System.Environment.Exit(int)"/> can itself hang. When <see cref="BackstopDelay"/> has elapsed,
/// the backstop fails the process fast.
/// </remarks>
internal sealed class ForcedProcessExit
{
    /// <summary>How long the backstop waits before it abandons a <see cref="System.Environment.Exit(int)"/> that hangs.</summary>
    internal static readonly TimeSpan BackstopDelay = TimeSpan.FromSeconds(10);

    private static readonly TimeSpan ErrorReportFlushTimeout = TimeSpan.FromSeconds(2);

    private readonly Action<TimeSpan, string> _armBackstop;
    private readonly Action<string> _logError;
    private readonly Action<TimeSpan> _flushErrorReports;
    private readonly Action<int> _exitProcess;

    /// <summary>Builds the exit that ends the process: backstop thread, error log entry, error report flush, then <see cref="System.Environment.Exit(int)"/>.</summary>
    public ForcedProcessExit()
        : this(StartBackstopThread,
               reason => Log.App.Error(reason),
               timeout => SentrySdk.Flush(timeout),
               Environment.Exit)
    {
    }

    /// <remarks>
    /// The seams let a test stand the steps in without ending the test process: the backstop arming, the error log,
    /// the error report flush, and the final exit. The production constructor wires them to the real process calls.
    /// </remarks>
    internal ForcedProcessExit(
        Action<TimeSpan, string> armBackstop,
        Action<string> logError,
        Action<TimeSpan> flushErrorReports,
        Action<int> exitProcess)
    {
        _armBackstop = armBackstop;
        _logError = logError;
        _flushErrorReports = flushErrorReports;
        _exitProcess = exitProcess;
    }

    /// <summary>Ends the process with the given exit code, recording <paramref name="reason"/> in the error log.</summary>
    public void Run(int exitCode, string reason)
    {
        // The backstop is armed before anything else, so a log or flush that hangs is still
        // covered by the fail-fast after ten seconds.
        _armBackstop(BackstopDelay, string.Create(CultureInfo.InvariantCulture, $"The exit watchdog's forced exit with code {exitCode} did not end the process within {BackstopDelay.TotalSeconds:0} s. {reason}"));

        // Logging and flushing each catch their own failure, so neither can keep the exit call
        // from being reached.
        try
        {
            _logError(reason);
        }
        catch (Exception exception)
        {
            Console.Error.WriteLine($"Failed to log the forced exit: {exception}");
        }

        try
        {
            // The flush is capped at two seconds, well inside the ten second backstop delay, so it
            // cannot use up the backstop window.
            _flushErrorReports(ErrorReportFlushTimeout);
        }
        catch (Exception exception)
        {
            Console.Error.WriteLine($"Failed to send the error reports before the forced exit: {exception}");
        }

        // If this returns or hangs, the background backstop thread still ends the process with
        // FailFast once the delay elapses.
        _exitProcess(exitCode);
    }

    /// <summary>
    /// Runs on its own thread because the calling thread is the one that may hang inside the exit
    /// call.
    /// </summary>
    private static void StartBackstopThread(TimeSpan delay, string message)
    {
        var backstopThread =
            new Thread(() =>
                       {
                           Thread.Sleep(delay);
                           Environment.FailFast(message);
                       })
            {
                // A background thread never keeps the process alive, so a normal exit is not held
                // up by the pending sleep.
                Name = "Forced exit backstop",
                IsBackground = true
            };
        backstopThread.Start();
    }
}
