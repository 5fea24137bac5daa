/*
 * Bridges Direct3D 11 textures into a WPF D3DImage by opening them as Direct3D 9 textures through
 * their DXGI shared handles, on a device obtained from StaticD3dDevice. GetSharedHandle reads a
 * texture's shared handle. OpenSharedTexture, or a delegate passed to the internal constructor,
 * turns that handle into a Direct3D 9 texture in the format chosen by TranslateFormat.
 * LogRefusedTexture reports a failed open once, naming the adapters on both sides.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using MotionCatalyst.Logging;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Direct3D9;
using TelnoRen.Utilities.Ref;
using Device = SharpDX.Direct3D9.Device;
using Resource = SharpDX.DXGI.Resource;

namespace MelraLin.Video.GUI.WPF.DirectX;

public sealed partial class DxImageSource : D3DImage, IDisposable
{
    /// <summary>
    /// Lists only B8G8R8A8_UNorm, although TranslateFormat also maps two other formats.
    /// </summary>
    public static readonly SharpDX.DXGI.Format[] AcceptableFormats =
    [
        SharpDX.DXGI.Format.B8G8R8A8_UNorm
    ];

    /// <summary>
    /// Interface id that GetSharedHandle queries on a texture to reach its DXGI Resource.
    /// </summary>
    private static readonly Guid DxgiResourceGuid = new("035f3ab4-482e-4e50-b41f-8a7f8bd8960b");

    private static readonly Duration _timeoutDuration = new(TimeSpan.Zero);

    /// <summary>
    /// Pairs a Direct3D 11 texture with the Direct3D 9 texture and surface opened for it.
    /// </summary>
    private readonly Dictionary<Texture2D, (Texture d3d9Texture, Surface d3D9Surface)> _cache = new();

    private readonly TelnoRen.Utilities.Ref.Ref<StaticD3dDevice.DeviceWrapper> _staticD3DDevice;

    /// <summary>
    /// Set once in the constructor, to the supplied delegate or else to OpenSharedTexture.
    /// </summary>
    private readonly Func<Texture2D, Texture2DDescription, Format, Texture> _openSharedTexture;
    private bool _isDisposed;
    private bool _hasLoggedRefusedTexture;
    private IntPtr _currentBackBufferPtr;

    /// <summary>
    /// Uses the device from StaticD3dDevice.Create and the built-in OpenSharedTexture.
    /// </summary>
    public DxImageSource()
        : this(StaticD3dDevice.Create(), null)
    {
    }

    internal DxImageSource(
        TelnoRen.Utilities.Ref.Ref<StaticD3dDevice.DeviceWrapper> device,
        Func<Texture2D, Texture2DDescription, Format, Texture>? openSharedTexture)
    {
        _staticD3DDevice = device;
        _openSharedTexture = openSharedTexture ?? OpenSharedTexture;
    }

    private Texture OpenSharedTexture(Texture2D texture, Texture2DDescription description, Format format)
    {
        // A texture without DXGI Resource support, or without a shared handle, yields IntPtr.Zero,
        // and that is rejected here before any Direct3D 9 call.
        var sharedHandle = GetSharedHandle(texture);
        if (sharedHandle == IntPtr.Zero)
        {
            throw new ArgumentNullException("handle");
        }

        var d3DDevice = _staticD3DDevice.Value.Device;
        // Passing the handle by ref makes Direct3D 9 open the existing shared surface instead of
        // allocating a new one; the size comes from the description, with one level, render-target
        // usage and the default pool.
        return new Texture(d3DDevice, description.Width, description.Height, 1, Usage.RenderTarget, format, Pool.Default, ref sharedHandle);
    }

    private void LogRefusedTexture(SharpDX.SharpDXException e, Texture2D texture, Texture2DDescription description, bool deviceLost)
    {
        // Only the first refusal is logged while this flag stays set, so a texture that keeps
        // failing does not repeat the warning.
        if (_hasLoggedRefusedTexture)
        {
            return;
        }

        _hasLoggedRefusedTexture = true;
        // When the device is lost, the Direct3D 9 adapter is reported as lost rather than queried.
        Log.Video.Warn(e,
            $"Direct3D 9 refused to open the preview's shared texture, so the preview shows no video while this texture is used. " +
            $"Texture: {description.Width}x{description.Height} {description.Format}, bind flags {description.BindFlags}, option flags {description.OptionFlags}. " +
            $"D3D11 adapter: {DescribeTextureAdapter(texture) ?? "unknown"}. " +
            $"Direct3D 9 adapter: {(deviceLost ? "lost" : DescribeDirect3D9Adapter() ?? "unknown") }.");
    }

    private static string? DescribeTextureAdapter(Texture2D texture)
    {
        try
        {
            // The texture's own device leads to its adapter; the using declarations release both
            // COM references.
            using var dxgiDevice = texture.Device.QueryInterface<SharpDX.DXGI.Device>();
            using var adapter = dxgiDevice.Adapter;
            // Trailing NUL characters are trimmed from the adapter name.
            return adapter.Description.Description.TrimEnd('\0');
        }
        catch (SharpDX.SharpDXException)
        {
            return null;
        }
    }

    private string? DescribeDirect3D9Adapter()
    {
        var d3DDevice = _staticD3DDevice.Value.Device;
        if (d3DDevice == null)
        {
            return null;
        }

        try
        {
            using var direct3D = d3DDevice.Direct3D;
            // Always describes adapter ordinal 0.
            var identifier = direct3D.GetAdapterIdentifier(0);
            return identifier.Description;
        }
        catch (SharpDX.SharpDXException)
        {
            return null;
        }
    }

    private IntPtr GetSharedHandle(Texture2D texture)
    {
        // QueryInterfaceOrNull returns IntPtr.Zero instead of throwing when the texture does not
        // expose the interface.
        var pResource = texture.QueryInterfaceOrNull(DxgiResourceGuid);
        if (pResource == IntPtr.Zero)
        {
            return IntPtr.Zero;
        }

        // Wrapping the pointer and disposing the wrapper releases the reference that the query
        // added.
        using var resource = CppObject.FromPointer<Resource>(pResource);
        return resource.SharedHandle;
    }

    private static Format TranslateFormat(SharpDX.DXGI.Format format)
    {
        // Example: B8G8R8A8_UNorm maps to A8R8G8B8, the same byte layout written in Direct3D 9's
        // high-to-low channel order; any format not listed gives Unknown.
        return format switch
        {
            SharpDX.DXGI.Format.R10G10B10A2_UNorm => Format.A2B10G10R10,
            SharpDX.DXGI.Format.R16G16B16A16_Float => Format.A16B16G16R16F,
            SharpDX.DXGI.Format.B8G8R8A8_UNorm => Format.A8R8G8B8,
            _ => Format.Unknown
        };
    }

    private void ClearRenderTarget()
    {
        // Passes no texture and asks that the previous one not be cleared.
        UpdateRenderTarget(null, shouldClearPreviousTexture: false);
    }
}
