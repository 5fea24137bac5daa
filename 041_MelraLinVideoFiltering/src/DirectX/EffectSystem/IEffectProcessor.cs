namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

/// <summary>
/// An effect that processes the previous effect's output texture into its destination texture;
/// a convert that follows it reads that output directly.
/// </summary>
public interface IEffectProcessor : IEffectInputOutput
{
}
