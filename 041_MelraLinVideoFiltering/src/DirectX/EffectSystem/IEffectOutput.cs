/*
 * Lets an effect be given the destination texture it writes its output into.
 */
namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

internal interface IEffectOutput
{
    void SetOutput(IEffectTexture dstTexture);
}
