/*
 * Effect that uploads a NativeImage using a device context and describes its input media type and
 * textures. Its output is optional and set through SetOutput, and it can configure an IConvert
 * effect with an output texture.
 */
using MelraLin.Video.Core;
using SharpDX.Direct3D11;

namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

public interface IUpload : IEffect
{
    public void UploadImage(NativeImage image, DeviceContext deviceContext);

    public void SetOutput(IEffectTexture dstTexture);

    public ImageMediaType InputMediaType { get; }

    public InputResourceDescriptor[] InputResourceConfig { get; }

    public Texture2DDescription[] InputTextureConfig { get; }

    public IEffectTexture? Output { get; }

    public void ConfigureConvertEffect(IConvert convertEffect, IEffectTexture outputTexture);
}
