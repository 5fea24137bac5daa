/*
 * Creates a shareable Direct3D 11 fence and a handle that CUDA can import, then queues fence
 * signals on a D3D11 device context. Each Signal call uses the next value from a private counter
 * starting at 1, so signaled values strictly increase from the fence's initial 0. Creation fails,
 * returning null, when the device or context lacks the newer fence-capable interfaces.
 */
using System;

namespace MelraLin.Video.ML.Interop;

/// <summary>
/// D3D11 Fence for async GPU-to-GPU synchronization with CUDA.
/// Uses ID3D11Device5::CreateFence and ID3D11DeviceContext4::Signal.
/// </summary>
public sealed class D3D11Fence : IDisposable
{
    /// <summary>
    /// The standard Win32 GENERIC_ALL access right requested for the shared handle.
    /// </summary>
    private const int GenericAll = 0x10000000;

    private readonly SharpDX.Direct3D11.Fence _fence;
    private readonly SharpDX.Direct3D11.DeviceContext4 _context4;
    private bool _isDisposed;

    public nint SharedHandle { get; }
    public bool IsValid => !_isDisposed;
    /// <summary>
    /// Starts above the fence's initial value of 0, so the first signal is observable.
    /// </summary>
    private ulong _nextFenceValue = 1;

    private D3D11Fence(SharpDX.Direct3D11.Fence fence, SharpDX.Direct3D11.DeviceContext4 context4, nint sharedHandle)
    {
        _fence = fence;
        _context4 = context4;
        SharedHandle = sharedHandle;
    }

    public static D3D11Fence? TryCreate(SharpDX.Direct3D11.Device device, SharpDX.Direct3D11.DeviceContext context)
    {
        SharpDX.Direct3D11.DeviceContext4? context4 = null;

        try
        {
            // QueryInterface throws when the device lacks ID3D11Device5, and the catch below turns
            // that into a null result.
            using var device5 = device.QueryInterface<SharpDX.Direct3D11.Device5>();
            context4 = context.QueryInterface<SharpDX.Direct3D11.DeviceContext4>();

            var fence = new SharpDX.Direct3D11.Fence(device5, 0, SharpDX.Direct3D11.FenceFlags.Shared);

            nint sharedHandle = fence.CreateSharedHandle(
                null,
                GenericAll,
                null);

            // Without a shared handle CUDA has nothing to import, so the fence is discarded.
            if (sharedHandle == nint.Zero)
            {
                fence.Dispose();
                context4?.Dispose();
                return null;
            }

            return new D3D11Fence(fence, context4!, sharedHandle);
        }
        catch
        {
            context4?.Dispose();
            return null;
        }
    }

    /// <summary>
    /// Signal the fence at next value. D3D11 calls this when rendering is complete.
    /// </summary>
    /// <returns>The fence value that was signaled</returns>
    public ulong Signal()
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);

        // Post-increment: the first call signals and returns 1, the second returns 2.
        ulong value = _nextFenceValue++;
        // Queued on the context, so the GPU sets the value only after work issued earlier on it.
        _context4.Signal(_fence, (long)value);
        return value;
    }

    public void Dispose()
    {
        if (_isDisposed) return;
        // Set before releasing the COM objects, so repeat calls return early and IsValid turns
        // false.
        _isDisposed = true;

        _fence.Dispose();
        _context4.Dispose();
    }
}
