/*
 * Effect pass that takes input of a given media type and converts it, describing the input
 * textures and shader resource views it needs; the destination texture is set separately through
 * SetOutput.
 */
using MelraLin.Video.Core;
using SharpDX.Direct3D11;

namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

public interface IEffectInputAndConvert : IEffect, IEffectPassDxShader
{
    InputResourceDescriptor[] InputResourceConfig { get; }

    InputResourceViewConfig[] InputResourceViewConfigs { get; }

    Texture2DDescription[] InputTextureConfig { get; }

    (ShaderResourceViewDescription, int)[] InputResourceViewConfig { get; }

    void SetOutput(IEffectTexture dstTexture);

    ImageMediaType InputMediaType { get; }
}
