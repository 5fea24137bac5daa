using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.MotionCatalyst.DomainModel;
using SharpDX.Direct3D11;

namespace MelraLin.Video.Filtering;

/// <summary>
///     An immutable, thread-safe representation of an image based on a Direct3D 11 Texture2D.
/// </summary>
public sealed class NativeImageDxTexture : NativeImage1
{
  /// <summary>
  /// The stride is Width * 4 because the buffer is declared BGRA8 at 32 bits per pixel. A texture
  /// 1920 pixels wide gives 7680 bytes per row.
  /// </summary>
  public NativeImageDxTexture(Texture2D texture, ImageMediaType mediaType) 
    : base(mediaType, 
    new NativeBufferTexture2D(texture), 
    texture.Description.Width * 4, // Note: width in bytes, not pixels
    new NativeImageSize(new Size(texture.Description.Width, texture.Description.Height), ImagePixelFormatEnum.BGRA8, 32))
  {
  }
}
