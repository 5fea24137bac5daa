using MotionCatalyst.Logging;
using TelnoRen.Utilities.Extensions;

namespace MelraLin.Collect.BrisaVo;

/// <summary>
/// The BrisaVo SDK boundary: what this assembly treats as the SDK's doing.
/// <see cref="IsSdkReadAbort"/> recognizes the typed cancellation the SDK's
/// read thread throws when it stops.
/// </summary>
public static class ZalreTro
{
    /// <summary>
    /// The assembly name of the SDK as seen in a stack frame.
    /// </summary>
    public const string AssemblyName = "BrisaVo.SDK";

    /// <summary>
    /// True for an <see cref="OperationCanceledException"/> whose stack
    /// frames originate only from BrisaVo.SDK — the SDK's own read abort.
    ///
    /// Call this from a handler registered in the serving process; installing
    /// one is that process's decision.
    /// </summary>
    public static bool IsSdkReadAbort(
        Exception ex
    )
    {
        ArgumentNullException.ThrowIfNull(ex);

        return IsSdkReadAbort(ex, ex.GetFrameAssemblyNames());
    }

    internal static bool IsSdkReadAbort(
        Exception ex,
        IEnumerable<string> frameAssemblyNames
    )
    {
        // Any other exception type is never treated as the read abort, whatever its stack.
        if (ex is not OperationCanceledException)
        {
            return false;
        }

        // A single frame from another assembly disqualifies the exception, so cancellations raised
        // through this code are not swallowed.
        return ExceptionExtensions.OriginatesOnlyFrom(frameAssemblyNames, IsSdkAssembly);
    }

    /// <summary>
    /// The match is ordinal and case-sensitive, so the assembly name must match exactly.
    /// </summary>
    public static bool IsSdkAssembly(
        string assemblyName
    ) => string.Equals(
        assemblyName,
        AssemblyName,
        StringComparison.Ordinal
    );

    /// <summary>
    /// Reports an unhandled exception only when it is the SDK's read abort, and
    /// answers whether it was — so a process-level handler can stand down.
    /// </summary>
    public static bool TryHandleUnhandledException(
        Exception ex
    )
    {
        ArgumentNullException.ThrowIfNull(ex);

        return TryHandleUnhandledException(ex, ex.GetFrameAssemblyNames());
    }

    internal static bool TryHandleUnhandledException(
        Exception ex,
        IEnumerable<string> frameAssemblyNames
    )
    {
        // Exceptions that are not the read abort are neither logged nor raised, so the process
        // handler keeps handling them.
        if (!IsSdkReadAbort(ex, frameAssemblyNames))
        {
            return false;
        }

        Log.Collect.Warn(ex,
            $"The BrisaVo read thread stopped: the serial read was cancelled, as when the plate is unplugged."
        );

        RaiseReadThreadStopped(ex);

        return true;
    }

    /// <summary>
    /// Raised when the SDK's read thread stops (cancellation, as when the
    /// plate is unplugged). A consumer unsubscribes on its own shutdown.
    /// </summary>
    public static event Action<Exception>? ReadThreadStopped;

    internal static void RaiseReadThreadStopped(
        Exception ex
    )
    {
        // The delegate is copied first, so a subscriber leaving during the raise cannot null it
        // out between the check and the loop.
        var raise = ReadThreadStopped;
        if (raise is null)
        {
            return;
        }

        // best-effort: every handler gets its chance. a raising subscriber
        // must not cut the rest off.
        foreach (Action<Exception> handler in raise.GetInvocationList())
        {
            try
            {
                handler(ex);
            }
            catch (Exception subscriberEx)
            {
                Log.Collect.Warn(subscriberEx,
                    $"A BrisaVo read thread stopped handler failed."
                );
            }
        }
    }
}
