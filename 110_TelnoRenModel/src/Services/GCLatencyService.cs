/*
 * Changes the process-wide GC latency mode and returns a token that sets back the mode active at
 * the call; disposing the token more than once restores only once. GCSettings is global, so the
 * last token disposed wins. For example, A sets Interactive to SustainedLowLatency and B sets it
 * to LowLatency. Disposing A and then B leaves SustainedLowLatency, not Interactive.
 */
using System.Runtime;
using JetBrains.Annotations;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Services;

/// <summary>
/// Implements IGCLatencyService by temporarily changing GCSettings.LatencyMode.
/// </summary>
public sealed class GCLatencyService : IGCLatencyService
{
    /// <summary>
    /// The mode is assigned even when unchanged; only the log is skipped.
    /// </summary>
    public IDisposable SetLatencyMode(GCLatencyMode mode)
    {
        var previousMode = GCSettings.LatencyMode;

        if (previousMode != mode)
        {
            Log.General.Debug($"GC latency mode changed: {previousMode} -> {mode}");
        }

        GCSettings.LatencyMode = mode;

        return new GCLatencyModeRestore(previousMode);
    }

    private sealed class GCLatencyModeRestore(GCLatencyMode previousMode) : IDisposable
    {
        private readonly GCLatencyMode _previousMode = previousMode;
        private bool _disposed;

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            var currentMode = GCSettings.LatencyMode;
            if (currentMode != _previousMode)
            {
                Log.General.Debug($"GC latency mode restored: {currentMode} -> {_previousMode}");
            }

            GCSettings.LatencyMode = _previousMode;
            _disposed = true;
        }
    }
}
