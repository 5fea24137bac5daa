using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using MotionCatalyst.Logging;

namespace TelnoRen.Utilities;

/// <summary>
/// Registers the process's last-resort unhandled-exception handler. It lets the named handled cases through
/// and leaves every other exception on the runtime's standard path (the process is terminated rethrowing it).
/// </summary>
public sealed class ProcessUnhandledExceptionHandler
{
    private readonly Action<Func<Exception, bool>> _register;

    /// <summary>
    /// 0 until Install runs and 1 afterwards; an int so it can be swapped atomically with
    /// Interlocked.
    /// </summary>
    private int _installed;

    /// <summary>
    /// The process-wide unhandled-exception handler. The runtime accepts a single handler per process, so all unhandled-exception
    /// policy lives behind this one instance: the entry point registers every handled case with a single
    /// <see cref="Install" /> call rather than having handlers race each other.
    /// </summary>
    public static ProcessUnhandledExceptionHandler Instance { get; } = new(ExceptionHandling.SetUnhandledExceptionHandler);
    /// <summary>
    /// Internal so a test can pass its own register delegate instead of the real process-wide
    /// registration.
    /// </summary>
    internal ProcessUnhandledExceptionHandler(Action<Func<Exception, bool>> register)
    {
        _register = register ?? throw new ArgumentNullException(nameof(register));
    }

    /// <summary>
    /// Installs this process's unhandled-exception handler. <paramref name="filters" /> lets a known-expected unhandled exception
    /// through to the standard path; any exception no filter claims is rethrown by the runtime and ends the process. Call it once, early at startup.
    /// <para />
    /// Every filter is offered the exception, but only one handler is ever registered — the runtime accepts a single one per process. So pass
    /// every filter to a single call here rather than installing one handler per filter; a second call throws <see cref="InvalidOperationException" />
    /// rather than silently replacing the first with a handler that ignores it.
    /// </summary>
    /// <param name="filters">Predicates identifying exceptions to let through as expected.</param>
    /// <exception cref="ArgumentNullException"><paramref name="filters" /> is <see langword="null" />.</exception>
    /// <exception cref="InvalidOperationException">The handler is already installed; the host accepts one handler per process.</exception>
    public void Install(params Func<Exception, bool>[] filters)
    {
        ArgumentNullException.ThrowIfNull(filters);
        // The exchange sets the flag and reads the old value in one step, so of two racing calls
        // exactly one registers and the other throws. The flag stays set even if registration
        // below fails.
        if (Interlocked.Exchange(ref _installed, 1) != 0)
        {
            throw new InvalidOperationException(
                "The process unhandled exception handler is already installed. The runtime accepts one handler per process, so pass every filter to a single Install call.");
        }

        // Copied so later changes to the caller's params array cannot alter the filters the
        // registered handler evaluates.
        var installed = filters.ToArray();
        _register(ex => IsHandledByAny(ex, installed));
    }
    
    private static bool IsHandledByAny(Exception ex, IReadOnlyList<Func<Exception, bool>> filters)
    {
        // Filters run in array order and stop at the first one that returns true, so later filters
        // never see an exception an earlier one claimed.
        foreach (var filter in filters)
        {
            try
            {
                if (filter(ex)) return true;
            }
            catch (Exception filterException)
            {
                // A filter must never be what kills the process: a crash here would itself take the host
                // down mid-evaluation. Log the broken filter and let the exception run the standard path.
                Log.App.Warn(filterException, "An unhandled exception filter failed; leaving the exception unhandled.");
            }
        }

        // No filter claimed it, or every claiming filter threw; either way the exception stays on
        // the standard path.
        return false;
    }
}
