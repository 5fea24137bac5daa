/*
 * Turns a rendered BGRA effect texture into a reference-counted NativeImage for the GPU path. The
 * constructor checks the requested format, then fixes the output media type and a texture
 * description sized from the input. When a device reference is supplied, it also builds a
 * RenderTargetBundlePool. Copy first checks the rendered size against that description. It then
 * copies into a rented pool bundle, or into a newly allocated texture when the pool returns none,
 * or, with no device, wraps the effect texture itself. ConfigurePoolCapacity replaces the pool,
 * and Dispose releases the pool before the device reference.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Filtering;

internal sealed class GpuCopyBackTexture : IGpuCopyBack
{
    /// <summary>
    /// Formats a caller may request; the constructor rejects any other, and FilterAcceptableFormats
    /// intersects candidate lists with this array.
    /// </summary>
    public static ImageFormat[] AcceptedFormats =
    [
        new(ImagePixelFormatEnum.BGRA, ColorRange.Full, ColorSpace.BT709),
        new(ImagePixelFormatEnum.BGRA, ColorRange.Broadcast, ColorSpace.BT2020)
    ];

    /// <summary>
    /// Bundle limit for the pool built in the constructor, and the value PoolMaxCapacity reports
    /// until ConfigurePoolCapacity changes it.
    /// </summary>
    private const int DefaultPoolCapacity = 40;
    
    /// <summary>
    /// Null when built through the two-argument constructor; the pool, both pool-related paths of
    /// Copy and ConfigurePoolCapacity all depend on it.
    /// </summary>
    private readonly Ref<DeviceWithPools>? _deviceWithPools;
    private readonly Texture2DDescription _textureDesc;

    private RenderTargetBundlePool? _pool;
    private bool _isDisposed;

    public GpuCopyBackTexture(ImageMediaType inputMediaType, ImageFormat outputImageFormat)
        : this(null, inputMediaType, outputImageFormat)
    {
    }

    private int _configuredPoolCapacity = DefaultPoolCapacity;

    public GpuCopyBackTexture(
        Ref<DeviceWithPools>? deviceWithPools, 
        ImageMediaType inputMediaType, 
        ImageFormat outputImageFormat) 
    {
        InputMediaType = inputMediaType;
        if (!AcceptedFormats.Contains(outputImageFormat))
            throw new ArgumentException("Output video format not supported",nameof(outputImageFormat))
                .AddData(outputImageFormat, nameof(outputImageFormat));
        
        // The output media type uses BGRA full range BT.709 whichever accepted format was passed;
        // size, flip and pixel aspect come from the input.
        var cached =  new ImageFormat(
            ImagePixelFormatEnum.BGRA,
            ColorRange.Full,
            ColorSpace.BT709
        );
        
        OutputMediaType = ImageMediaType.Cache.CreateCached(
            cached,
            inputMediaType.Size,
            inputMediaType.IsFlipped,
            inputMediaType.PixelAR);
        
        // Describes pooled textures and the fixed geometry that ValidateRenderedSize enforces: one
        // mip, no multisampling, bindable as both shader input and render target, and shared.
        _textureDesc = new Texture2DDescription
        {
            Width = inputMediaType.Size.Width,
            Height = inputMediaType.Size.Height,
            MipLevels = 1,
            ArraySize = 1,
            Format = Format.B8G8R8A8_UNorm,
            SampleDescription = new SampleDescription(1, 0),
            Usage = ResourceUsage.Default,
            BindFlags = BindFlags.ShaderResource | BindFlags.RenderTarget,
            CpuAccessFlags = CpuAccessFlags.None,
            OptionFlags = ResourceOptionFlags.Shared,
        };

        if (deviceWithPools != null)
        {
            _deviceWithPools = deviceWithPools;
            _pool = new RenderTargetBundlePool(
                _deviceWithPools.Value.Value.Device,
                _textureDesc,
                maxCapacity: DefaultPoolCapacity);
        }
    }

    public Ref<NativeImage> Copy(DeviceContext deviceContext, IEffectTexture effectTexture)
    {
        // Runs before any path, so a size change throws instead of copying between textures of
        // different sizes.
        ValidateRenderedSize(effectTexture);
        // Pool path (zero-copy): rent a bundle and reference the GPU texture.
        if (_deviceWithPools.HasValue && _pool != null)
        {
            var bundle = _pool.TryRent();
            if (bundle != null)
            {
                deviceContext.CopyResource(effectTexture.Texture, bundle.Texture);
                // Flush submits the queued copy to the GPU before the image is handed out.
                deviceContext.Flush();

                // The wrapper receives both the bundle and the pool, which lets the bundle go back
                // to the pool rather than being owned outright.
                var pooledTexture = new NativeImagePooledTexture(
                    bundle,
                    _pool,
                    OutputMediaType);
                return pooledTexture.Own<NativeImage>();
            }

            // Pool exhausted - fall back to allocating a new texture.
            var fallbackDesc = new Texture2DDescription
            {
                Width = InputMediaType.Size.Width,
                Height = InputMediaType.Size.Height,
                MipLevels = 1,
                ArraySize = 1,
                Format = Format.B8G8R8A8_UNorm,
                SampleDescription = new SampleDescription(1, 0),
                Usage = ResourceUsage.Default,
                BindFlags = BindFlags.ShaderResource,
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.Shared
            };
            
            // Reaching here means TryRent returned null, for example with 40 bundles in flight at
            // the default capacity; the new texture belongs to the returned image, not the pool,
            // and is bound only as a shader resource.
            var fallbackDeviceWithPools = _deviceWithPools.Value;
            var fallbackDev = fallbackDeviceWithPools.Value.Device;
            
            var fallbackTexture = new Texture2D(fallbackDev, fallbackDesc);
            {
                deviceContext.CopyResource(effectTexture.Texture, fallbackTexture);
                deviceContext.Flush();

                var ownedNativeImage = new NativeImageOwnedTexture(fallbackTexture, OutputMediaType);
                return ownedNativeImage.Own<NativeImage>();
            }
        }
        
        // Fallback: NativeImageDxTexture borrows effectTexture.Texture directly. The next Copy()
        // call will render into the same texture, corrupting this frame's pixel data. Only safe
        // when frames are consumed sequentially with no overlap.
        var dxTextureNativeImage = new NativeImageDxTexture(effectTexture.Texture, OutputMediaType);
        return dxTextureNativeImage.Own<NativeImage>();
    }

    /// <summary>
    /// Compares only width and height against the constructor description; a 1920x1080 setup
    /// receiving a 1280x720 frame throws with both sizes attached, while equal sizes return at
    /// once.
    /// </summary>
    private void ValidateRenderedSize(IEffectTexture effectTexture)
    {
        var textureDescription = effectTexture.Texture.Description;
        if (textureDescription.Width == _textureDesc.Width
            && textureDescription.Height == _textureDesc.Height)
            return;

        var expectedWidth = _textureDesc.Width;
        var expectedHeight = _textureDesc.Height;
        var renderedWidth = textureDescription.Width;
        var renderedHeight = textureDescription.Height;
        throw new InvalidOperationException(
            "Rendered frame size does not match the configure-time encode geometry. "
            + "A geometry-affecting filter changed the output size after the copy-back pool was sized; "
            + "the GPU encode path requires a fixed output size for the whole session.")
            .AddData(expectedWidth, nameof(expectedWidth))
            .AddData(expectedHeight, nameof(expectedHeight))
            .AddData(renderedWidth, nameof(renderedWidth))
            .AddData(renderedHeight, nameof(renderedHeight));
    }

    public ImageMediaType OutputMediaType { get; }
    public ImageMediaType InputMediaType { get; }

    public int PoolInFlight => _pool?.InFlight ?? 0;
    public int PoolTotalCreated => _pool?.TotalCreated ?? 0;
    /// <summary>
    /// Zero when there is no pool, otherwise the last capacity accepted by ConfigurePoolCapacity,
    /// starting at 40.
    /// </summary>
    public int PoolMaxCapacity => _pool != null ? _configuredPoolCapacity : 0;

    /// <summary>
    /// Does nothing without a device reference or for a capacity of zero or less, and skips
    /// rebuilding when a pool already exists at that capacity; otherwise the current pool is
    /// disposed and replaced by one with the same texture description.
    /// </summary>
    public void ConfigurePoolCapacity(int capacity)
    {
        if (!_deviceWithPools.HasValue || capacity <= 0)
            return;
        if (_pool != null && _configuredPoolCapacity == capacity)
            return;
        _configuredPoolCapacity = capacity;
        _pool?.Dispose();
        _pool = new RenderTargetBundlePool(
            _deviceWithPools.Value.Value.Device,
            _textureDesc,
            maxCapacity: capacity);
    }

    public void Dispose()
    {
        if (_isDisposed)
            return;

        // The flag is set in finally, so a throw during disposal still makes later calls return
        // immediately.
        try
        {
            _pool?.Dispose();
            _deviceWithPools?.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Keeps the candidates the comparer matches against AcceptedFormats; Intersect drops
    /// duplicates and keeps the order of outputFormats.
    /// </summary>
    public static IEnumerable<ImageFormat> FilterAcceptableFormats(
        IEnumerable<ImageFormat> outputFormats, VideoFormatComparer videoFormatComparer)
    {
        return outputFormats
            .Intersect(AcceptedFormats, videoFormatComparer);
    }
}
