/*
 * Wraps a plain GPU resource copy as an effect whose single pass is the object itself, so a source
 * texture can be copied into a destination texture inside the effect pipeline. Size and format
 * pass through unchanged.
 */
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Utils.Types;
using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;

namespace MelraLin.Video.Filtering.DirectX.Effects;

/// <summary>
/// A pass that copies its input to its output, making the SharedTexture pipeline usable.
/// Essentially we just create a 'pass.'
/// </summary>
internal sealed class SharedOutputCopy: IEffectSimple, IEffectPassCustom
{
   private readonly IEffectPass[] _passes;
   private IEffectTexture _srcTexture;
   private IEffectTexture _dstTexture;

   public SharedOutputCopy(ImageFormat format)
   {
      InputFormat = format;
      OutputFormat = format;
      // The object is its own and only pass, which is why it implements both the effect and the
      // custom-pass interfaces.
      _passes = [this];
   }

   public ImageFormat InputFormat { get; }
   public ImageFormat OutputFormat { get; }
   public IEffectPass[] Passes => _passes;
   public RawColor4? RenderBackground => null;
   public IEffectTexture Output => _dstTexture;

   /// <summary>
   /// Returning the input size keeps source and destination dimensions equal, which the
   /// whole-resource copy in Render depends on.
   /// </summary>
   public Size GetOutputSize(Size inputSize)
   {
      return inputSize;
   }

   public void SetInputOutput(IEffectTexture srcTexture, IEffectTexture dstTexture)
   {
      _srcTexture = srcTexture;
      _dstTexture = dstTexture;
   }

   public void Render(DeviceContext deviceContext)
   {
      // Render does nothing until SetInputOutput has supplied both textures.
      if (_srcTexture == null || _dstTexture == null)
      {
         return;
      }

      // Direct3D 11 only allows a whole-resource copy between resources of the same type and
      // dimensions with compatible formats.
      deviceContext.CopyResource(_srcTexture.Texture, _dstTexture.Texture);
   }

   /// <summary>
   /// The textures belong to whoever passed them in, so nothing is released here.
   /// </summary>
   public void Dispose()
   {
   }
}
