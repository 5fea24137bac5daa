/*
 * Effect composed of other effects, exposed as the SubEffects array.
 */
namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

public interface IEffectCombined : IEffect
{
    IEffect[] SubEffects { get; }
}
