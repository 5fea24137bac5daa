/*
 * Maps one Direct3D texture with the given map mode and flags and exposes it as a single-plane
 * NativeImage. Its size comes from the texture's own description, and its pixel format comes from
 * the texture format unless an override is passed. The image holds the caller's texture reference
 * and also a separate share inside the mapping. Dispose unmaps first and then releases the
 * texture.
 */
using System;
using SharpDX.Direct3D11;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.Filtering.DirectX;
using TelnoRen.Utilities.Ref;
using NativeImage = MelraLin.Video.Core.NativeImage;

namespace MelraLin.Video.Filtering;

public sealed class DxTextureNativeImageRGBA : NativeImage
{
    private readonly NativeBufferTextureMap _mappedNativeBufferTexture;
    private readonly Ref<Texture2D> _texture;

    private bool _isDisposed;

    public DxTextureNativeImageRGBA(DeviceContext deviceContext, ImageMediaType mediaType, Ref<Texture2D> texRef, MapMode mapMode = MapMode.Read, MapFlags mapFlags = MapFlags.None, ImagePixelFormatEnum? overrideImageFormat = null)
    {
        MediaType = mediaType;
        _texture = texRef;

        // The mapping gets its own share, so the texture stays alive while mapped even though
        // _texture is released separately.
        _mappedNativeBufferTexture = new NativeBufferTextureMap(deviceContext, texRef.Share(), mapMode, mapFlags);

        var size = new Utils.Types.Size(texRef.Value.Description.Width, texRef.Value.Description.Height);
        Size = new NativeImageSize(size, overrideImageFormat ?? texRef.Value.Description.Format.GetImagePixelFormat(), Align: 32);
    }

    public override ImageMediaType MediaType { get; }

    public override bool IsDisposed => _isDisposed;

    public override int Length => 1;
    public override NativeImageSize Size { get; }

    public override NativeBuffer GetBuffer(int index)
    {
        if (index < 0 || index > 1)
            throw new ArgumentOutOfRangeException(nameof(index));

        var buffer = _mappedNativeBufferTexture;

        return buffer;
    }

    public override int GetLineSize(int index)
    {
        if (index < 0 || index > 1)
            throw new ArgumentOutOfRangeException(nameof(index));

        var buffer = _mappedNativeBufferTexture;

        // The stride is the row pitch reported by the mapping, read on each call.
        return buffer.DataBox.RowPitch;
    }

    public override void Dispose()
    {
        if (_isDisposed)
            return;
        try
        {
            _mappedNativeBufferTexture.Dispose();
            _texture.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
