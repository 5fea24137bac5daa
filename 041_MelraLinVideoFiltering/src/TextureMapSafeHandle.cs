/*
 * Maps subresource 0 of a referenced Direct3D 11 texture into CPU memory and exposes it as an
 * owned byte SafeBuffer. The constructor maps while holding a lock on the device context.
 * Releasing the handle unmaps, unless the context or texture is already disposed, and then
 * disposes the texture reference.
 */
namespace MelraLin.Video.Filtering;

using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using MelraLin.Utils.Utils;

public sealed class TextureMapSafeHandle : SafeBuffer
{
    private readonly DeviceContext _deviceContext;
    private readonly IRef<Texture2D> _texture;

    private bool _isDisposed;

    private readonly object _syncRoot = new();

    public TextureMapSafeHandle(DeviceContext deviceContext, IRef<Texture2D> texture,
        MapMode mapMode = MapMode.Read, MapFlags mapFlags = MapFlags.None) : base(true)
    {
        _deviceContext = deviceContext ?? throw new ArgumentNullException(nameof(deviceContext));
        _texture = texture ?? throw new ArgumentNullException(nameof(texture));
        lock (_deviceContext)
        {
            DataBox = _deviceContext.MapSubresource(texture.Value, 0, mapMode, mapFlags);
        }
        SetHandle(DataBox.DataPointer);
        // The size uses row pitch, which can exceed the visible bytes per row: a pitch of 7680
        // times a height of 1080 gives 8,294,400 bytes.
        var size = DataBox.RowPitch * texture.Value.Description.Height;
        Initialize<byte>((uint)size);
    }

    public DataBox DataBox { get; }

    protected override bool ReleaseHandle()
    {
        lock (_syncRoot)
        {
            // This flag makes the unmap and the disposal of the reference happen once, even if
            // release runs again.
            if (!_isDisposed)
            {
                lock (_deviceContext)
                {
                    if (!_deviceContext.IsDisposed && !_texture.Value.IsDisposed)
                    {
                        _deviceContext.UnmapSubresource(_texture.Value, 0);
                    }
                }
                ((IDisposable)_texture).Dispose();
                _isDisposed = true;
            }
        }
        return true;
    }
}
