namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

/// <summary>
/// Represents an effect pipeline stage that accepts texture inputs, applies conversion or rendering, and exposes one or more passes with resources.
/// </summary>
public interface IEffectConvertAndOutput : IDisposable
{
    /// <summary>
    /// Passes expose each shader pass with the resources it binds.
    /// </summary>
    IEffectPassDxShaderWithInputResources[] Passes { get; }

    void SetInput(IEffectTexture srcTexture);
    /// <summary>
    /// Overload for stages that read several textures at once.
    /// </summary>
    void SetInput(params IEffectTexture[] srcTextures);
}
