using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.MotionCatalyst.DomainModel;
using SharpDX.Direct3D11;

namespace MelraLin.Video.Filtering;

/// <summary>
/// A NativeImage that wraps a Texture2D and takes ownership of it.
/// Useful for compute shader outputs where the texture wasn't created through the pool.
/// The texture will be disposed when this NativeImage is disposed.
/// </summary>
public sealed class NativeImageOwnedTexture : NativeImage1
{
    private Texture2D? _texture;

    public NativeImageOwnedTexture(Texture2D texture, ImageMediaType mediaType) 
        : base(mediaType, 
               new NativeBufferTexture2D(texture), 
               texture.Description.Width * 4,
               new NativeImageSize(new Size(texture.Description.Width, texture.Description.Height), 
                                  ImagePixelFormatEnum.BGRA8, 32))
    {
        _texture = texture ?? throw new ArgumentNullException(nameof(texture));
    }

    /// <summary>
    /// Disposes the owned texture and the NativeImage.
    /// </summary>
    public override void Dispose()
    {
        // Dispose the texture if we own it
        if (_texture != null)
        {
            // The field is cleared after disposing so that a second Dispose skips the texture and
            // only reaches base.Dispose.
            _texture.Dispose();
            _texture = null;
        }
        
        // The texture is released before the base buffer that wraps it.
        base.Dispose();
    }
}
