using MelraLin.Utils.Types;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.Core;
using MelraLin.MotionCatalyst.DomainModel;
using SharpDX.Direct3D11;

namespace MelraLin.Video.Filtering;

/// <summary>
///   A NativeImage backed by a pooled D3D11 render target. On dispose, the bundle
///   returns to its pool instead of being released to the GPU.
/// </summary>
public sealed class NativeImagePooledTexture : NativeImage1
{
  private RenderTargetBundle? _bundle;
  private readonly RenderTargetBundlePool _pool;
  private int _disposed;

  public NativeImagePooledTexture(RenderTargetBundle bundle, RenderTargetBundlePool pool, ImageMediaType mediaType)
    : base(mediaType,
      new NativeBufferTexture2D(bundle.Texture),
      bundle.Texture.Description.Width * 4,
      new NativeImageSize(
        new Size(bundle.Texture.Description.Width, bundle.Texture.Description.Height),
        mediaType.ImageFormat.PixelFormat, 32))
  {
    _bundle = bundle ?? throw new ArgumentNullException(nameof(bundle));
    _pool = pool ?? throw new ArgumentNullException(nameof(pool));
  }

  /// <summary>
  ///   Gets the D3D11 texture backing this image.
  /// </summary>
  public Texture2D Texture => _bundle?.Texture
    ?? throw new ObjectDisposedException(nameof(NativeImagePooledTexture));

  /// <summary>
  ///   Gets the underlying render target bundle.
  /// </summary>
  public RenderTargetBundle Bundle => _bundle
    ?? throw new ObjectDisposedException(nameof(NativeImagePooledTexture));

  /// <summary>
  ///   Returns the bundle to the pool instead of disposing the base texture buffer.
  /// </summary>
  public override void Dispose()
  {
    // Only the first caller gets past this exchange, even across threads, so the bundle is
    // returned at most once.
    if (Interlocked.Exchange(ref _disposed, 1) != 0)
      return;

    // Once the bundle is detached, Texture and Bundle throw ObjectDisposedException. base.Dispose
    // is not called, so the texture stays alive inside the pool.
    var bundle = Interlocked.Exchange(ref _bundle, null);
    if (bundle != null)
    {
      // Errors from the pool are swallowed, so Dispose never throws here.
      try
      {
        _pool.Return(bundle);
      }
      catch
      {
        // Bundle cleanup is best-effort.
      }
    }
  }
}
