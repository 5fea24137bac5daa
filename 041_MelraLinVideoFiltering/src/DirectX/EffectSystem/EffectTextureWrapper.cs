using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

/// <summary>
///     Wraps a raw <see cref="Texture2D"/> + <see cref="ShaderResourceView"/> as an <see cref="IEffectTexture"/>.
/// </summary>
/// <remarks>
///     <para>
///     No pool ownership, no ref-count semantics beyond the underlying D3D texture's natural COM refcount.
///     <see cref="Dispose"/> is a no-op: the wrapper doesn't own the texture and releasing it here would break the
///     convention that DX effects don't take ownership of input textures (the upstream caller/pool does).
///     </para>
/// </remarks>
internal sealed class EffectTextureWrapper : IEffectTexture
{
    public Texture2D Texture { get; }

    public ShaderResourceView ShaderResource { get; }

    public RenderTargetView? RenderTarget => null;

    /// <summary>
    /// Read from the texture description on every call, so it follows the wrapped texture.
    /// </summary>
    public Size Size => new( Texture.Description.Width, Texture.Description.Height );

    public EffectTextureWrapper( Texture2D texture, ShaderResourceView srv )
    {
        Texture = texture;
        ShaderResource = srv;
    }

    public Ref<Texture2D>? TryBorrowTexture() => null;

    public NativeImagePooledTexture? TryClaimForEncoding( ImageMediaType mediaType ) => null;

    public void Dispose()
    {
        // No-op: wrapper doesn't own the texture, so we don't release it.
    }
}
