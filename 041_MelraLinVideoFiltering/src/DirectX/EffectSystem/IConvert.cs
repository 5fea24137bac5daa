/*
 * Contract for a conversion effect: it describes its input textures and resource views, and takes
 * source and destination textures together.
 */
using SharpDX.Direct3D11;

namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

public interface IConvert : IEffectConverter, IEffectInputOutput
{
    InputResourceDescriptor[] InputResourceConfig { get; }

    InputResourceViewConfig[] InputResourceViewConfigs { get; }

    Texture2DDescription[] InputTextureConfig { get; }

    (ShaderResourceViewDescription, int)[] InputResourceViewConfig { get; }
}
