/*
 * Turns one shader resource string into another string.
 */
namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

public interface IShaderResourceProcessor
{
    public string ProcessShaderResource(string shaderResource);
}
