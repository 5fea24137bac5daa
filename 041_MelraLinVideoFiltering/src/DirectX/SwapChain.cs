using System;
using SharpDX;
using SharpDX.Direct3D11;
using Device = SharpDX.Direct3D11.Device;
using MelraLin.Video.Core;
using SharpDX.DXGI;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Filtering.DirectX;

/// <summary>
/// A ring of textures. Swap hands out the next texture to write, and CurrentTexture is the one last
/// handed out.
/// </summary>
public sealed class SwapChain : IDisposable
{
    private readonly IEffectTexture[] _textures;
    private int _current;
    private bool _isDisposed;

    /// <summary>
    /// When true, textures are backed by D3D12 committed heaps (zero-copy eligible).
    /// </summary>
    public bool UsesD3D12Textures { get; }

    /// <summary>
    /// Creates a D3D11 DEFAULT texture swap chain (backwards-compatible path).
    /// </summary>
    public SwapChain(Ref<Device> device, Texture2DDescription texDesc, int count = 2)
        : this(device, texDesc, count, (d, t) => new EffectTexture(d, t))
    {
    }

    /// <summary>
    /// Creates a swap chain where each texture uses the provided factory.
    /// </summary>
    internal SwapChain(Ref<Device> device, Texture2DDescription texDesc, int count,
        Func<Ref<Device>, Texture2DDescription, IEffectTexture> createTexture)
    {
        // Every texture gets its own shared device reference, and the reference passed in is
        // released when construction ends.
        using (device)
        {
            Description = texDesc;
            Count = count;
            UsesD3D12Textures = false;
            _textures = new IEffectTexture[count];

            try
            {
                for (int i = 0; i < count; i++)
                {
                    _textures[i] = createTexture(device.Share(), texDesc);
                }
            }
            catch
            {
                // Slots after the failing index are still null, so they are skipped.
                foreach (var tex in _textures)
                {
                    tex?.Dispose();
                }
                throw;
            }
        }
    }

    /// <summary>
    /// Private constructor for already-created textures (D3D12 render target or D3D11 DEFAULT).
    /// </summary>
    private SwapChain(IEffectTexture[] textures, Texture2DDescription texDesc, bool usesD3D12)
    {
        _textures = textures;
        Description = texDesc;
        Count = textures.Length;
        UsesD3D12Textures = usesD3D12;
    }

    /// <summary>
    /// Creates a D3D12-backed render target swap chain.
    /// Returns null when the device does not support zero-copy.
    /// </summary>
    public static SwapChain? CreateD3D12(
        Ref<DeviceWithPools> deviceWithPools,
        Texture2DDescription texDesc,
        int count = 2)
    {
        // The reference passed in is released when this method returns; each texture shares its
        // own.
        using var ownedDevice = deviceWithPools;

        // Returns null rather than throwing, so callers can fall back to the D3D11 constructor.
        if (!deviceWithPools.Value.SupportsZeroCopy)
        {
            return null;
        }

        var textures = new IEffectTexture[count];
        try
        {
            for (int i = 0; i < count; i++)
            {
                textures[i] = new EffectTextureD3D12(
                    deviceWithPools.Share(),
                    texDesc.Width,
                    texDesc.Height,
                    texDesc.Format);
            }
            // The ring takes ownership of the textures only on success. Until then, the catch
            // below disposes every texture already created.
            return new SwapChain(textures, texDesc, true);
        }
        catch
        {
            foreach (var tex in textures)
            {
                (tex as IDisposable)?.Dispose();
            }
            throw;
        }
    }

    /// <summary>
    /// Gets the D3D12 texture at the specified index, or null if not D3D12-backed.
    /// </summary>
    public EffectTextureD3D12? GetD3D12Texture(int index)
    {
        if (!UsesD3D12Textures || index < 0 || index >= _textures.Length)
            return null;
        return _textures[index] as EffectTextureD3D12;
    }

    /// <summary>
    /// Gets the current D3D12 texture, or null if not D3D12-backed.
    /// </summary>
    public EffectTextureD3D12? CurrentD3D12Texture => GetD3D12Texture((_current - 1 + _textures.Length) % _textures.Length);

    public Texture2DDescription Description { get; private set; }
    public int Count { get; }

    /// <summary>
    /// Before the first Swap, this returns the last slot.
    /// </summary>
    public IEffectTexture CurrentTexture => _textures[(_current - 1 + _textures.Length) % _textures.Length];
    
    public IEffectTexture Swap()
    {
        IEffectTexture rtn = _textures[_current];

        _current++;
        _current %= _textures.Length;
        
        return rtn;
    }
    
    public void Dispose()
    {
        if (_isDisposed) return;

        try
        {
            foreach (IEffectTexture texture in _textures)
            {
                texture.Dispose();
            }
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
