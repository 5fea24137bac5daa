/*
 * Wraps a Direct3D 11 buffer, refreshed through a device context by UpdateResource.
 */
using SharpDX.Direct3D11;

namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

public interface IShaderBuffer : IDisposable
{
    SharpDX.Direct3D11.Buffer Buffer { get; }

    void UpdateResource(DeviceContext deviceContext);
}
