/*
 * Presents a reference-counted Direct3D 11 texture as a 32-bit BGRA8 image whose buffer wraps the
 * texture and whose size comes from the texture's description.
 */
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.MotionCatalyst.DomainModel;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Filtering;

public sealed class NativeImageRefSharedTexture : NativeImage1
{
  private readonly Ref<Texture2D> _texture;

  /// <summary>
  /// The row pitch passed to the base is the width times four bytes, so a 1920-wide texture gives
  /// 7680.
  /// </summary>
  public NativeImageRefSharedTexture(Ref<Texture2D> texture, ImageMediaType mediaType) 
    : base(mediaType, 
    new NativeBufferTexture2D(texture.Value), 
    texture.Value.Description.Width * 4, 
    new NativeImageSize(new Size(texture.Value.Description.Width, texture.Value.Description.Height), ImagePixelFormatEnum.BGRA8, 32))
  {
    _texture = texture;
  }
}
