namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

/// <summary>
/// An effect that converts one image format into another.
/// </summary>
public interface IEffectConverter : IEffect
{
}
