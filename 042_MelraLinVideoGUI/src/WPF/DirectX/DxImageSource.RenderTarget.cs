using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using SharpDX.Direct3D11;
using SharpDX.Direct3D9;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.GUI.WPF.DirectX;

public sealed partial class DxImageSource
{
    /// <summary>
    /// Shows the D3D11 texture through the Direct3D 9 texture opened from its shared handle, or nothing when
    /// <paramref name="texture"/> is null or empty. The passed reference is owned here and released before returning:
    /// the Direct3D 9 texture in the cache keeps the shared resource alive while it is shown. With
    /// <paramref name="shouldClearPreviousTexture"/> the previous back buffer is detached before another one is set.
    /// Runs on the image's dispatcher. Returns true when the Direct3D 9 device is lost, so the owner rebuilds the image
    /// source on a fresh device.
    /// </summary>
    public bool UpdateRenderTarget(Ref<Texture2D>? texture, bool shouldClearPreviousTexture)
    {
        using var textureRef = texture.GetValueOrDefault();

        if (_isDisposed)
            return false;

        if (_staticD3DDevice.Value.IsLost)
            return true;

        var backBufferPtr = IntPtr.Zero;
        if (textureRef.HasValue)
        {
            var texture2D = textureRef.Value;
            var description = texture2D.Description;
            var format = TranslateFormat(description.Format);
            if (format == Format.Unknown)
                return false;

            if (!_cache.TryGetValue(texture2D, out var entry))
            {
                try
                {
                    var d3d9Texture = _openSharedTexture(texture2D, description, format);
                    entry = (d3d9Texture, d3d9Texture.GetSurfaceLevel(0));
                }
                catch (SharpDX.SharpDXException e)
                {
                    var code = e.ResultCode.Code;
                    var deviceLost = code == SharpDX.Direct3D9.ResultCode.DeviceLost.Result.Code
                                     || code == SharpDX.Direct3D9.ResultCode.DeviceRemoved.Result.Code
                                     || code == SharpDX.Direct3D9.ResultCode.DeviceHung.Result.Code;
                    if (deviceLost)
                        _staticD3DDevice.Value.SetLost();

                    LogRefusedTexture(e, texture2D, description, deviceLost);
                    if (deviceLost)
                        StaticD3dDevice.ResetIfLost();

                    return deviceLost;
                }

                RemoveReleasedTextures();
                _cache[texture2D] = entry;
            }

            backBufferPtr = entry.d3D9Surface.NativePointer;
        }

        // A zero timeout skips this frame when the front buffer is busy; Unlock is due either way.
        var isLocked = TryLock(_timeoutDuration);
        try
        {
            if (!isLocked)
                return false;

            if (backBufferPtr != _currentBackBufferPtr)
            {
                if (shouldClearPreviousTexture && _currentBackBufferPtr != IntPtr.Zero && backBufferPtr != IntPtr.Zero)
                    SetBackBuffer(D3DResourceType.IDirect3DSurface9, IntPtr.Zero);

                SetBackBuffer(D3DResourceType.IDirect3DSurface9, backBufferPtr);
                _currentBackBufferPtr = backBufferPtr;
            }

            if (backBufferPtr != IntPtr.Zero)
                AddDirtyRect(new Int32Rect(0, 0, PixelWidth, PixelHeight));
        }
        finally
        {
            Unlock();
        }

        return false;
    }

    /// <summary>
    /// Drops the Direct3D 9 twins of D3D11 textures that have been released, except the one shown now.
    /// </summary>
    private void RemoveReleasedTextures()
    {
        List<Texture2D>? released = null;
        foreach (var (key, value) in _cache)
        {
            if (key.IsDisposed && value.d3D9Surface.NativePointer != _currentBackBufferPtr)
                (released ??= new List<Texture2D>()).Add(key);
        }

        if (released == null)
            return;

        foreach (var key in released)
        {
            var (d3d9Texture, d3D9Surface) = _cache[key];
            _cache.Remove(key);
            d3D9Surface.Dispose();
            d3d9Texture.Dispose();
        }
    }

    /// <summary>
    /// Releases the Direct3D 9 textures and this image's share of the device. May run off the dispatcher, so the
    /// back buffer itself is left to WPF.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;

        _isDisposed = true;
        foreach (var (d3d9Texture, d3D9Surface) in _cache.Values)
        {
            d3D9Surface.Dispose();
            d3d9Texture.Dispose();
        }

        _cache.Clear();
        _staticD3DDevice.Dispose();
    }
}
