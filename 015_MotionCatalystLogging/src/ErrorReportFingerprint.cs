namespace MotionCatalyst.Logging;

/// <summary>
/// Per-event fingerprint override for the error-reporting pipeline.
///
/// Installing a fingerprint with <see cref="Use"/> before calling a <c>Log.Error</c>-class
/// method lets the event be grouped apart from the rest of the project's noise.
/// Typically a rule id or a per-fact constant:
/// <code>
/// using (ErrorReportFingerprint.Use(new[] { "license-backdating-v1" }))
///     Log.Licensing.Error("tamper detected");
/// </code>
/// </summary>
public static class ErrorReportFingerprint
{
    /// <summary>
    /// The fingerprint, or <c>null</c> when none is set. Thread-static because
    /// logging calls can come from any thread; a scope set on one thread doesn't
    /// leak to another.
    /// </summary>
    [ThreadStatic]
    private static string[]? t_current;

    /// <summary>The active fingerprint for this thread, or <c>null</c>.</summary>
    public static string[]? Current => t_current;

    /// <summary>Install <paramref name="fingerprint"/>; dispose to restore the prior value (nestable).</summary>
    public static IDisposable Use(string[] fingerprint)
    {
        ArgumentNullException.ThrowIfNull(fingerprint);
        // The prior value is captured so nested scopes restore the outer fingerprint rather than
        // clearing it.
        string[]? previous = t_current;
        t_current = fingerprint;
        return new Restore(previous);
    }

    private sealed class Restore : IDisposable
    {
        private readonly string[]? _previous;

        public Restore(string[]? previous) => _previous = previous;

        /// <summary>
        /// Scopes must be disposed in reverse order on the thread that created them; disposing on
        /// another thread writes that thread's slot instead.
        /// </summary>
        public void Dispose() => t_current = _previous;
    }
}
