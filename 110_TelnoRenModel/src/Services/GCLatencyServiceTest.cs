/*
 * Test double that records the latency mode in CurrentMode, starting at Interactive, and never
 * touches GCSettings. Its tokens restore the earlier value once, following the same
 * last-dispose-wins order as the real service. Unlike that service, it logs every change, even to
 * the same mode.
 */
using System.Runtime;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Services;

/// <summary>
/// For unit tests - no side effects, doesn't actually change GC modes.
/// </summary>
public sealed class GCLatencyServiceTest : IGCLatencyService
{
    public GCLatencyMode CurrentMode { get; private set; } = GCLatencyMode.Interactive;

    public IDisposable SetLatencyMode(GCLatencyMode mode)
    {
        var previousMode = CurrentMode;

        Log.General.Debug($"GC latency mode changed (test): {previousMode} -> {mode}");
        CurrentMode = mode;

        // The token keeps this instance so that disposing it updates this service's CurrentMode
        // through RestoreMode.
        return new GCLatencyModeRestore(this, previousMode);
    }

    private void RestoreMode(GCLatencyMode mode)
    {
        var currentMode = CurrentMode;
        Log.General.Debug($"GC latency mode restored (test): {currentMode} -> {mode}");
        CurrentMode = mode;
    }

    private sealed class GCLatencyModeRestore(GCLatencyServiceTest service, GCLatencyMode previousMode) : IDisposable
    {
        private readonly GCLatencyServiceTest _service = service;
        private readonly GCLatencyMode _previousMode = previousMode;
        private bool _disposed;

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _service.RestoreMode(_previousMode);
            _disposed = true;
        }
    }
}
