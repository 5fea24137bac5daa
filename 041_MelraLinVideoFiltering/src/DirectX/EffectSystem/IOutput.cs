/*
 * Output stage whose passes take input resources; it accepts one source texture or several.
 */
using SharpDX.Mathematics.Interop;

namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

public interface IOutput : IDisposable
{
    public IEffectPassDxShaderWithInputResources[] Passes { get; }

    void SetInput(IEffectTexture srcTexture);

    void SetInput(params IEffectTexture[] srcTextures);
}
