using System.Runtime.CompilerServices;
using MelraLin.Logging;

namespace MotionCatalyst.Logging;

/// <summary>
/// Detects whether an exception (or its inner / aggregated exceptions) indicates the
/// disk is full, so call sites can log at reduced severity without polluting the
/// error stream when the cause isn't a program bug.
/// </summary>
/// <remarks>
/// Walks the exception tree because the write that fails can be nested several
/// layers deep inside other exceptions. The following are recognised:
/// <list type="bullet">
///   <item><description>
///     On <see cref="System.IO.IOException"/> and
///     <see cref="System.Security.Cryptography.CryptographicException"/>: the native
///     HRESULTs <c>ERROR_DISK_FULL</c> (<c>0x80070070</c>) and
///     <c>ERROR_HANDLE_DISK_FULL</c> (<c>0x80070027</c>).
///   </description></item>
///   <item><description>
///     Our own <see cref="IDiskFullIndicator"/> marker for any failure that has
///     lost its underlying cause but still knows whether the local disk hit a
///     capacity ceiling.
///   </description></item>
/// </list>
/// </remarks>
public static class DiskFull
{
    /// <summary>
    /// HRESULT for ERROR_DISK_FULL ("There is not enough space on the disk."),
    /// stored in <see cref="System.Exception.HResult"/> as an unsigned 32-bit
    /// quantity.
    /// </summary>
    private const uint ErrorDiskFull = 0x80070070u;

    /// <summary>
    /// HRESULT for ERROR_HANDLE_DISK_FULL ("The disk is full."),
    /// stored in <see cref="System.Exception.HResult"/> as an unsigned 32-bit
    /// quantity. Like ERROR_DISK_FULL, it is treated as local disk capacity being
    /// exhausted.
    /// </summary>
    private const uint ErrorHandleDiskFull = 0x80070027u;

    // Depth guard for pathological inner/AggregateException chains; protects against
    // cyclic exception chains constructed by misbehaving code.
    private const int MaxDepth = 32;

    /// <summary>
    /// Returns true when <paramref name="exception"/> or any exception reachable via
    /// <see cref="System.Exception.InnerException"/> / <see cref="AggregateException.InnerExceptions"/>
    /// signals a disk-capacity condition. Returns false on null input.
    /// </summary>
    public static bool IsDiskFull(Exception? exception)
    {
        return IsDiskFull(exception, depth: 0);
    }

    /// <summary>
    /// Recursive helper for <see cref="IsDiskFull(System.Exception?)"/>, carrying the current
    /// traversal depth so we can bail out after <see cref="MaxDepth"/> levels rather than
    /// recursing indefinitely on cyclic exception graphs.
    /// </summary>
    private static bool IsDiskFull(Exception? exception, int depth)
    {
        // The depth limit stops traversal after 33 levels (0 to 32), so a cyclic or very deep
        // chain returns false instead of overflowing the stack.
        if (exception is null || depth > MaxDepth)
        {
            return false;
        }

        if (IsDiskFullItself(exception))
        {
            return true;
        }

        // AggregateException.InnerException exposes only the first member, so every entry in
        // InnerExceptions is walked before falling back to the plain chain.
        if (exception is AggregateException aggregate)
        {
            foreach (Exception inner in aggregate.InnerExceptions)
            {
                if (IsDiskFull(inner, depth + 1))
                {
                    return true;
                }
            }
        }

        // A null InnerException ends the walk with false through the null check above.
        return IsDiskFull(exception.InnerException, depth + 1);
    }

    /// <summary>
    /// Tests whether <paramref name="exception"/> itself (without recursing into
    /// <see cref="Exception.InnerException"/> or aggregate members) signals a disk-full
    /// condition. Checks our own <see cref="IDiskFullIndicator"/> marker first, then, on
    /// <c>IOException</c> / <c>CryptographicException</c> only, the HRESULTs
    /// <see cref="ErrorHandleDiskFull"/> and <see cref="ErrorDiskFull"/>. Other
    /// exception types return false here.
    /// </summary>
    private static bool IsDiskFullItself(Exception exception)
    {
        // The marker is checked before the type filter, so any exception type implementing it
        // counts, even one that is neither IOException nor CryptographicException.
        if (exception is IDiskFullIndicator indicator && indicator.IsDiskFull)
        {
            return true;
        }

        // HResult is compared only on these two types; other types reusing the same codes are not
        // treated as disk full.
        if (exception is not (IOException or System.Security.Cryptography.CryptographicException))
        {
            return false;
        }

        // HResult is a signed int, and these codes have the top bit set; 0x80070070 reads as
        // -2147024784, so it is reinterpreted as unsigned before comparing with the uint
        // constants.
        uint hr = unchecked((uint)exception.HResult);
        return hr == ErrorHandleDiskFull || hr == ErrorDiskFull;
    }

    /// <summary>
    /// Disk-full-aware error-level wrapper. Logs at <c>Warn</c> when the exception graph
    /// looks like a capacity condition (per <see cref="IsDiskFull(System.Exception?)"/>),
    /// otherwise at the normal <c>Error</c> level. Captures the same caller info as the
    /// underlying <see cref="ISCLogger.Error(System.Exception, StringIfNotFormattableStringAdapter, int, string, string)"/>
    /// call so call sites stay zero-argument.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="logger"/> is <c>null</c>.</exception>
    public static void ErrorUnlessDiskFull(
        this ISCLogger logger, Exception exception, string message,
        [CallerLineNumber] int callerLineNumber = default,
        [CallerMemberName] string? methodName = default,
        [CallerFilePath] string? callerFilePath = default)
    {
        ArgumentNullException.ThrowIfNull(logger);

        // A null exception is not disk full, so it is logged at Error.
        if (IsDiskFull(exception))
        {
            // The suffix marks downgraded entries so they can still be told apart from ordinary
            // warnings.
            logger.Warn(exception, message + " (the disk is full)", callerLineNumber, methodName, callerFilePath);
            return;
        }

        logger.Error(exception, message, callerLineNumber, methodName, callerFilePath);
    }
}
