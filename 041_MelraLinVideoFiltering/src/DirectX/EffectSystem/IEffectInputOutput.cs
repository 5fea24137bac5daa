/*
 * Effect whose source and destination textures are assigned in one call.
 */
namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

public interface IEffectInputOutput : IEffect
{
    void SetInputOutput(IEffectTexture srcTexture, IEffectTexture dstTexture);
}
