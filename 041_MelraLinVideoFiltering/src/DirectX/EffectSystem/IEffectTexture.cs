/*
 * Disposable Direct3D 11 texture with render-target and shader-resource views and a size; it can
 * also be borrowed or claimed for encoding, and both of those may return null.
 */
using MelraLin.Utils.Types;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

public interface IEffectTexture : IDisposable
{
    SharpDX.Direct3D11.RenderTargetView RenderTarget { get; }

    SharpDX.Direct3D11.ShaderResourceView ShaderResource { get; }

    Size Size { get; }

    SharpDX.Direct3D11.Texture2D Texture { get; }

    Ref<SharpDX.Direct3D11.Texture2D>? TryBorrowTexture();

    NativeImagePooledTexture? TryClaimForEncoding(Core.ImageMediaType mediaType);
}
