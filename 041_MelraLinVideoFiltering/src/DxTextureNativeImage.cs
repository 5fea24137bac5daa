/*
 * Maps Direct3D textures for CPU reading and presents each mapped texture as one plane of a
 * NativeImage, taking ownership of the textures passed in. One constructor maps a single texture
 * and the other maps every texture in a list. Each plane's line size is the row pitch the driver
 * reports, which can exceed the visible row width. Dispose releases every mapping.
 */
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Types;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.Filtering.DirectX;
using NativeImage = MelraLin.Video.Core.NativeImage;

namespace MelraLin.Video.Filtering;

// Wraps mapped Direct3D textures as a NativeImage
internal sealed class DxTextureNativeImage : NativeImage
{
    private bool _isDisposed;
    private readonly NativeBuffer[] _buffers;

    private readonly int[] _lineSizes;

    public override ImageMediaType MediaType { get; }

    /// <summary>
    /// Maps only index. Takes over lifetime of texture
    /// </summary>
    /// <param name="deviceContext"></param>
    /// <param name="mediaType"></param>
    /// <param name="texture"></param>
    public DxTextureNativeImage(DeviceContext deviceContext, ImageMediaType mediaType, Ref<Texture2D> texture)
    {
        MediaType = mediaType;
        var ptr = new NativeBufferTextureMap(deviceContext, texture, MapMode.Read, MapFlags.None);
           
        var databox = ptr.DataBox;
        var description = texture.Value.Description;
        
        // The single texture becomes plane 0, with the mapped row pitch as its stride.
        _buffers = [ptr];
        _lineSizes = [databox.RowPitch];

        Size = new NativeImageSize(mediaType.Size, mediaType.ImageFormat.PixelFormat, Align: 32);
    }

    /// <summary>
    /// Takes over lifetime of textures. Maps all indices.
    /// </summary>
    /// <param name="deviceContext"></param>
    /// <param name="mediaType"></param>
    /// <param name="textures"></param>
    public DxTextureNativeImage(DeviceContext deviceContext, ImageMediaType mediaType, RefList<Texture2D> textures)
    {
        MediaType = mediaType;

        // Disposing the list when the constructor ends drops the caller's handle. Each texture
        // stays alive through the share held by its mapping.
        using var ownerShip = textures;
        _buffers = new NativeBuffer[textures.Length];
        _lineSizes = new int[textures.Length];

        for (int i = 0; i < textures.Length; i++)
        {
            var texRef = textures[i]; // Ownership over textures transfers into this. Is disposed of through the ptr object
            
            // Share gives the mapping its own reference, so the texture outlives the list's
            // disposal and is released when that plane is disposed.
            var ptr = new NativeBufferTextureMap(deviceContext, texRef.Share(), MapMode.Read, MapFlags.None);
           
            var databox = ptr.DataBox;
            var description = texRef.Value.Description;
            _buffers[i] = ptr;
            _lineSizes[i] = databox.RowPitch;
        }
        
        Size = new NativeImageSize(mediaType.Size, mediaType.ImageFormat.PixelFormat, Align: 32);
    }

    /// <summary>
    /// There is no range check here; an index outside 0 to Length - 1 throws from the array access.
    /// </summary>
    public override NativeBuffer GetBuffer(int index)
    {
        return _buffers[index];
    }

    public override int GetLineSize(int index)
    {
        return _lineSizes[index];
    }

    public override int Length => _buffers.Length;

    public override void Dispose()
    {
        if (_isDisposed)
            return;
        try
        {
            // Planes are disposed in order. The finally marks the image disposed even if one plane
            // throws, so a second Dispose does nothing.
            foreach (var buffer in _buffers)
            {
                buffer?.Dispose();
            }
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public override NativeImageSize Size { get; }

    public override bool IsDisposed => _isDisposed;
}
