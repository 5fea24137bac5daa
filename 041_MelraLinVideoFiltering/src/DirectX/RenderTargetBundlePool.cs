/*
 * Hands out reusable textures with optional render-target and shader-resource views, all from one
 * description, and caps how many are ever created. Renting takes from a concurrent free queue
 * first and creates a new bundle only after reserving a slot on an atomic counter. Returned
 * bundles go back to the queue; once the pool is disposed, queued and later-returned bundles are
 * disposed instead.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using SharpDX.Direct3D11;

namespace MelraLin.Video.Filtering.DirectX;

public sealed class RenderTargetBundle : IDisposable
{
    public Texture2D Texture { get; }
    public RenderTargetView? Rtv { get; }
    public ShaderResourceView? Srv { get; }
    public Texture2DDescription Description { get; }
    
    public RenderTargetBundle(Device device, Texture2DDescription desc, bool createRtv = true, bool createSrv = true)
    {
        Description = desc;

        Texture = new Texture2D(device, desc);
        
        if (createRtv)
            Rtv = new RenderTargetView(device, Texture);

        if (createSrv)
            Srv = new ShaderResourceView(device, Texture);
    }
    
    public void Dispose()
    {
        Rtv?.Dispose();
        Srv?.Dispose();
        Texture.Dispose();
    }
}

public sealed class RenderTargetBundlePool : IDisposable
{
    private readonly Device _device;
    private readonly Texture2DDescription _desc;
    private readonly bool _createRtv;
    private readonly bool _createSrv;
    private readonly int _maxCapacity;

    private readonly ConcurrentQueue<RenderTargetBundle> _free = new();
    private int _totalCreated;
    private volatile bool _disposed;

    /// <summary>
    /// Created minus queued; e.g. 3 created with 1 queued gives 2 rented out.
    /// </summary>
    public int InFlight => _totalCreated - _free.Count;
    public int TotalCreated => _totalCreated;

    public RenderTargetBundlePool(
        Device device,
        Texture2DDescription desc,
        int maxCapacity = 8,
        bool createRtv = true,
        bool createSrv = true)
    {
        _device = device ?? throw new ArgumentNullException(nameof(device));
        _desc = desc;
        _maxCapacity = maxCapacity;
        _createRtv = createRtv;
        _createSrv = createSrv;
    }

    public RenderTargetBundle? TryRent()
    {
        if (_disposed) return null;

        if (_free.TryDequeue(out var bundle))
            return bundle;

        // The slot is reserved before constructing, so concurrent renters cannot overshoot: with a
        // cap of 8 and 8 created, the increment yields 9, is undone, and null is returned.
        if (Interlocked.Increment(ref _totalCreated) <= _maxCapacity)
        {
            bundle = new RenderTargetBundle(_device, _desc, _createRtv, _createSrv);
            return bundle;
        }

        Interlocked.Decrement(ref _totalCreated);
        return null;
    }

    public void Return(RenderTargetBundle bundle)
    {
        if (bundle == null) return;

        if (_disposed)
        {
            SafeDispose(bundle);
            return;
        }

        _free.Enqueue(bundle);

        // Dispose may run between the first check and the enqueue; draining again disposes the
        // bundle just queued.
        if (_disposed)
            DrainAndDispose();
    }

    private void DrainAndDispose()
    {
        while (_free.TryDequeue(out var bundle))
            SafeDispose(bundle);
    }

    private static void SafeDispose(RenderTargetBundle bundle)
    {
        // Exceptions are swallowed so one failing bundle does not stop the drain.
        try { bundle.Dispose(); } catch { }
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        DrainAndDispose();
    }
}
