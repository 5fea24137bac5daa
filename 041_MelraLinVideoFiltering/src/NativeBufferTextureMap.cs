using System;
using MelraLin.MotionCatalyst.DomainModel;
using SharpDX;
using SharpDX.Direct3D11;

namespace MelraLin.Video.Filtering;

/// <summary>
///     Represents a native buffer that holds mapped data from a DirectX texture for CPU access. Ownership of the texture
///     resource is conveyed to the target system -- we are borrowing and returning it to the D3D device context.
///     Implements <see cref="IDisposable" /> to ensure proper resource management and unmapping of the texture when the
///     buffer is no longer needed.
///     <para>
///     In this way, this object maps the texture for CPU access, ownership of the texture resource is conveyed to the
///     target
///     system -- we are borrowing and returning it to the D3D device context.
///     </para>
/// </summary>
public sealed class NativeBufferTextureMap : NativeBuffer
{
    private readonly DeviceContext _deviceContext;
    private readonly TelnoRen.Utilities.Ref.Ref<Texture2D> _texture;
    private readonly Lock _syncRoot = new();

    public NativeBufferTextureMap(DeviceContext deviceContext, TelnoRen.Utilities.Ref.Ref<Texture2D> texture,
        MapMode mapMode = MapMode.Read, MapFlags mapFlags = MapFlags.None) : base(true)
    {
        _deviceContext = deviceContext ?? throw new ArgumentNullException(nameof(deviceContext));
        _texture = texture;

        /* Map the texture for CPU access. */
        lock (_deviceContext)
        {
            // D3D11 device contexts are not thread-safe, so the map is done under a lock on the
            // context. Other code using the same context must lock the same object for this to
            // exclude it.
            DataBox = _deviceContext.MapSubresource(texture.Value, 0, mapMode, mapFlags);
        }

        // Size covers whole rows including padding. For example, a RowPitch of 7680 and a Height
        // of 1080 give 8294400 bytes, even when fewer bytes per row hold pixels.
        var size = DataBox.RowPitch * texture.Value.Description.Height;

        // The handle is the mapped pointer and stays valid only while the subresource remains
        // mapped.
        base.SetHandle(DataBox.DataPointer);
        Size = (ulong)size;
    }

    /// <summary>
    ///     The mapping information for the texture, including the data pointer and row pitch.
    /// </summary>
    public DataBox DataBox { get; }

    /// <summary>
    /// Unmaps the texture, under the same lock on the context as the map, and releases the texture
    /// reference the map held.
    /// </summary>
    protected override bool ReleaseHandle()
    {
        using (_syncRoot.EnterScope())
        {
            lock (_deviceContext)
            {
                _deviceContext.UnmapSubresource(_texture.Value, 0);
            }

            _texture.Dispose();
            return true;
        }
    }
}
