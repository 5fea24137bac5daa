using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using SharpDX.Direct3D11;
using SharpDX.Direct3D12;
using System;
using TelnoRen.Utilities.Ref;
using Resource = SharpDX.Direct3D12.Resource;

namespace MelraLin.Video.Filtering.DirectX;

/// <summary>
/// GPU render target backed by a D3D12 committed heap, shared with D3D11
/// via WrapD3D12Resource. Provides ID3D11RenderTargetView for rendering
/// and exposes the underlying ID3D12Resource for D3D12-native encoding.
/// </summary>
public sealed class EffectTextureD3D12 : EffectSystem.IEffectTexture
{
    /// <summary>
    /// This instance holds the shared device reference, so the device stays alive while the D3D12
    /// texture and its D3D11 wrapper exist.
    /// </summary>
    private readonly Ref<DeviceWithPools> _deviceWithPools;
    private readonly Resource _d3d12Texture;
    private readonly Heap _d3d12Heap;
    /// <summary>
    /// This is the D3D11 view of _d3d12Texture. All D3D11 views below are built on it, not on the
    /// D3D12 resource.
    /// </summary>
    private readonly Texture2D _wrappedTexture;
    private readonly RenderTargetView _renderTarget;
    private readonly ShaderResourceView _shaderResource;

    private bool _isDisposed;

    public EffectTextureD3D12(
        Ref<DeviceWithPools> deviceWithPools,
        int width,
        int height,
        SharpDX.DXGI.Format format,
        bool createShaderResourceView = true,
        bool createRenderTarget = true)
    {
        _deviceWithPools = deviceWithPools;

        (Resource resource, Texture2D texture, Heap heap)? result =
            deviceWithPools.Value.CreateD3D12RenderTargetTexture(width, height, format);
        // A null result means D3D12 texture creation is unavailable. It is turned into an
        // exception so a half-built instance is never returned.
        if (result == null)
        {
            throw new InvalidOperationException("D3D12 render target texture creation failed. Device may not support D3D12.");
        }

        (_d3d12Texture, _wrappedTexture, _d3d12Heap) = result.Value;

        if (createShaderResourceView)
        {
            _shaderResource = new ShaderResourceView(deviceWithPools.Value.Device, _wrappedTexture);
        }

        if (createRenderTarget)
        {
            _renderTarget = new RenderTargetView(deviceWithPools.Value.Device, _wrappedTexture);
        }
    }

    /// <summary>
    /// The underlying D3D12 resource. Use this for CopyResource to native encoders,
    /// or hand it directly to GPU encoders without any copy.
    /// </summary>
    public Resource D3D12Texture => _d3d12Texture;

    /// <summary>
    /// Acquires this texture for D3D11 access. Must be called after D3D12 work
    /// completes and before any D3D11 rendering.
    /// </summary>
    public void AcquireForD3D11()
    {
        // The wrapped texture must be acquired before D3D11 renders into it, and released before
        // D3D12 uses it again. Calls must alternate in that order.
        _deviceWithPools.Value.AcquireWrappedResources(new SharpDX.Direct3D11.Resource[] { _wrappedTexture });
    }

    /// <summary>
    /// Releases this texture back to D3D12. Must be called after D3D11 rendering
    /// completes and before D3D12 encoding.
    /// </summary>
    public void ReleaseFromD3D11()
    {
        _deviceWithPools.Value.ReleaseWrappedResources(new SharpDX.Direct3D11.Resource[] { _wrappedTexture });
    }

    public RenderTargetView RenderTarget => _renderTarget;
    public ShaderResourceView ShaderResource => _shaderResource;
    public Size Size => new(_wrappedTexture.Description.Width, _wrappedTexture.Description.Height);
    public Texture2D Texture => _wrappedTexture;

    public Ref<Texture2D>? TryBorrowTexture()
    {
        // Borrowing is never offered for D3D12-backed textures, so callers must fall back to
        // Texture or D3D12Texture.
        return null;
    }

    public NativeImagePooledTexture? TryClaimForEncoding(ImageMediaType mediaType) => null;

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            // Views first, then the wrapped texture, the D3D12 resource and the heap it is placed in.
            _renderTarget?.Dispose();
            _shaderResource?.Dispose();
            _wrappedTexture.Dispose();
            _d3d12Texture.Dispose();
            _d3d12Heap.Dispose();
        }
        finally
        {
            _deviceWithPools.Dispose();
            _isDisposed = true;
        }
    }
}
