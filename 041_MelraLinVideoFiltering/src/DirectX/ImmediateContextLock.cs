using SharpDX.Direct3D11;
using System;

namespace MelraLin.Video.Filtering.DirectX;

/// <summary>
/// Provides lock-protected immediate context operations.
/// </summary>
/// <remarks>
/// The D3D11 immediate context is single-threaded. When D3D12 is enabled,
/// ID3D11On12Device.AcquireWrappedResources calls the immediate context from
/// a different thread. This class ensures all immediate context Flush and
/// ClearState calls acquire the same lock, preventing data races.
/// </remarks>
internal static class ImmediateContextLock
{
    /// <summary>
    /// Optional hook invoked while the device lock is held, before each context operation.
    /// Used by tests to verify lock ordering as a contract: if this hook observes
    /// <paramref name="device"/> unlocked while the protected block runs, the safe
    /// wrapper failed to serialize, regardless of whether the underlying call would
    /// have thrown ObjectDisposedException on its own.
    /// </summary>
    internal static Action<Device>? InsideLockForTesting { private get; set; }

    /// <summary>
    /// Acquires the device lock, then performs Flush + ClearState on the immediate context.
    /// Thread-safe against concurrent Flush calls from ID3D11On12Device.AcquireWrappedResources.
    /// </summary>
    public static void ClearStateAndFlush(Device device)
    {
        // The lock is taken on the device object itself, so every caller that serialises immediate
        // context use must lock that same instance.
        lock (device)
        {
            // The hook runs inside the lock, so a test can observe that the lock is held.
            InsideLockForTesting?.Invoke(device);
            var ctx = device.ImmediateContext;
            // ClearState runs before Flush, so bound resources are released before the queued
            // commands are submitted.
            ctx.ClearState();
            ctx.Flush();
        }
    }

    /// <summary>
    /// Acquires the device lock, then performs Flush on the immediate context.
    /// Thread-safe against concurrent Flush calls from ID3D11On12Device.AcquireWrappedResources.
    /// </summary>
    public static void Flush(Device device)
    {
        // Flush alone uses the same lock, so it cannot interleave with ClearStateAndFlush or with
        // wrapped-resource acquisition on another thread.
        lock (device)
        {
            InsideLockForTesting?.Invoke(device);
            device.ImmediateContext.Flush();
        }
    }
}
