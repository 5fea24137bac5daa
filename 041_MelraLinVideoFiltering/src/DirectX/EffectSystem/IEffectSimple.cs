/*
 * Effect defined by an array of passes, exposed through Passes.
 */
namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

public interface IEffectSimple : IEffect
{
    IEffectPass[] Passes { get; }
}
