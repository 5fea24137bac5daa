/*
 * Wraps one Direct3D 11 2D texture, either created here from a description or supplied by the
 * caller, together with optional render-target and shader-resource views onto it. Views on the
 * four listed typeless formats get an explicit typed format from a fixed lookup, since D3D11 views
 * need a typed format. The instance takes over the device and texture references and releases
 * views, texture and device on Dispose, or already in the constructor if any creation step throws.
 */
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Filtering.DirectX;

public sealed class EffectTexture : EffectSystem.IEffectTexture
{
    /// <summary>
    /// Taken over from the caller and released in Dispose, or in the constructor when creation
    /// fails.
    /// </summary>
    private readonly Ref<Device> _device;
    
    private readonly RenderTargetView _renderTarget;
    private readonly ShaderResourceView _shaderResource;
    /// <summary>
    /// Either the caller's reference or one made here with RefExtensions.Own; this instance
    /// disposes it in both cases.
    /// </summary>
    private readonly Ref<SharpDX.Direct3D11.Texture2D> _texture;

    private bool _isDisposed;
    
    public EffectTexture(
        Ref<Device> device,
        SharpDX.Direct3D11.Texture2DDescription texDesc,
        bool createShaderResourceView = true,
        Ref<SharpDX.Direct3D11.Texture2D>? texture = default,
        RenderTargetViewDescription renderTargetViewDescription = default,
        bool createRenderTarget = true)
    {
        _device = device;
        try
        {
            // When a texture reference is supplied, texDesc is not used.
            _texture = texture ?? RefExtensions.Own(new SharpDX.Direct3D11.Texture2D(device.Value, texDesc));

            if (createShaderResourceView)
            {
                _shaderResource = CreateShaderResourceView(device.Value, Texture);
            }

            if (createRenderTarget)
            {
                // A default description means the view is derived from the texture format; any
                // other description is used as given, with no typeless conversion.
                if (renderTargetViewDescription.Equals(default(RenderTargetViewDescription))) 
                { 
                    _renderTarget = CreateRenderTargetView(device.Value, Texture);
                }
                else
                {
                    _renderTarget = new RenderTargetView(device.Value, Texture, renderTargetViewDescription);
                }
            }
        }
        catch
        {
            // Release the views made before the failure, then the texture and device references
            // this instance took over, and rethrow.
            _renderTarget?.Dispose();
            _shaderResource?.Dispose();
            (texture ?? _texture).Dispose();
            device.Dispose();

            throw;
        }
    }

    public RenderTargetView RenderTarget => _renderTarget;
    public ShaderResourceView ShaderResource => _shaderResource;
    /// <summary>
    /// Read from the held texture on each access, so it matches that texture rather than texDesc.
    /// </summary>
    public Size Size => new(_texture.Value.Description.Width, _texture.Value.Description.Height);
    
    public Ref<SharpDX.Direct3D11.Texture2D>? TryBorrowTexture()
    {
        if (!_texture.TryShare(out Ref<SharpDX.Direct3D11.Texture2D> texShared)) return null;
        return texShared;
    }

    public SharpDX.Direct3D11.Texture2D Texture => _texture.Value;
    
    public NativeImagePooledTexture? TryClaimForEncoding(ImageMediaType mediaType) => null;
    
    /// <summary>
    /// Maps four typeless formats to typed ones, e.g. R32_Typeless to R32_Float; every other
    /// format, typeless or not, comes back unchanged and so takes the view path with no explicit
    /// description.
    /// </summary>
    private static SharpDX.DXGI.Format GetTypedFormat(SharpDX.DXGI.Format format) => format switch
    {
        // Typeless formats -> typed formats
        SharpDX.DXGI.Format.R16_Typeless => SharpDX.DXGI.Format.R16_UNorm,
        SharpDX.DXGI.Format.R32_Typeless => SharpDX.DXGI.Format.R32_Float,
        SharpDX.DXGI.Format.R8G8B8A8_Typeless => SharpDX.DXGI.Format.R8G8B8A8_UNorm,
        SharpDX.DXGI.Format.B8G8R8A8_Typeless => SharpDX.DXGI.Format.B8G8R8A8_UNorm,
        // Already typed formats - return unchanged
        _ => format
    };

    /// <summary>
    /// Creates a shader resource view, handling typeless formats by converting them to typed formats.
    /// </summary>
    private static ShaderResourceView CreateShaderResourceView(Device device, SharpDX.Direct3D11.Texture2D texture)
    {
        SharpDX.DXGI.Format texFormat = texture.Description.Format;
        SharpDX.DXGI.Format srvFormat = GetTypedFormat(texFormat);

        // A changed format marks a typeless texture; the view then exposes only mip 0 as a single
        // 2D texture.
        if (srvFormat != texFormat)
        {
            // Typeless format - create SRV with explicit typed format
            ShaderResourceViewDescription srvDesc = new()
            {
                Format = srvFormat,
                Dimension = ShaderResourceViewDimension.Texture2D,
                Texture2D = new()
                {
                    MipLevels = 1,
                    MostDetailedMip = 0
                }
            };
            return new ShaderResourceView(device, texture, srvDesc);
        }

        // Typed format - create SRV without explicit desc
        return new ShaderResourceView(device, texture);
    }

    /// <summary>
    /// Creates a render target view, handling typeless formats by converting them to typed formats.
    /// </summary>
    private static RenderTargetView CreateRenderTargetView(Device device, SharpDX.Direct3D11.Texture2D texture)
    {
        SharpDX.DXGI.Format texFormat = texture.Description.Format;
        SharpDX.DXGI.Format rtvFormat = GetTypedFormat(texFormat);

        // As with the shader view, a typeless texture gets a 2D view of mip slice 0 in the typed
        // format.
        if (rtvFormat != texFormat)
        {
            // Typeless format - create RTV with explicit typed format
            RenderTargetViewDescription rtvDesc = new()
            {
                Format = rtvFormat,
                Dimension = RenderTargetViewDimension.Texture2D,
                Texture2D = new()
                {
                    MipSlice = 0
                }
            };
            return new RenderTargetView(device, texture, rtvDesc);
        }

        // Typed format - create RTV without explicit desc
        return new RenderTargetView(device, texture);
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // Views go before the texture they reference; the device release and the flag sit in
        // finally, so both happen even if a dispose throws.
        try
        {
            _renderTarget?.Dispose();
            _shaderResource?.Dispose();
            _texture.Dispose();
        }
        finally
        {
            _device.Dispose();
            _isDisposed = true;
        }
    }
}
