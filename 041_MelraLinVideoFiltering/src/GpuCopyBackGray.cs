/*
 * Turns a GPU texture into a grayscale CPU image by running the BgraToGray shader passes and
 * copying each pass output into its own staging texture. The constructor fixes the output media
 * type and builds the converter on a shared device reference. Copy renders every pass first and
 * then copies all outputs, each step under the device-context lock, and wraps the staging textures
 * in one DxTextureNativeImage. Dispose releases the converter and then the device reference, once.
 */
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.Filtering.DirectX.Convert.Output;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.Windows;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Filtering;

public sealed class GpuCopyBackGray : IGpuCopyBack
{
    private readonly Ref<DeviceWithPools> _deviceWithPools;
    private readonly BgraToGray _gpuToCpu;

    private bool _isDisposed;

    public GpuCopyBackGray(Ref<DeviceWithPools> deviceWithPools,
        ImageMediaType inputMediaType,
        ImageFormat requestedOutputImageFormat,
        IShaderCompiler shaderCompiler)
    {
        ArgumentNullException.ThrowIfNull(inputMediaType);
        InputMediaType = inputMediaType;
        _deviceWithPools = deviceWithPools;
        // Only the pixel layout comes from the request; range and color space follow the input, so
        // a full-range BT709 input gives full-range BT709 gray output whatever the requested
        // format carried.
        var outputImageFormat = new ImageFormat(
            requestedOutputImageFormat.PixelFormat,
            inputMediaType.ImageFormat.ColorRange,
            inputMediaType.ImageFormat.ColorSpace);

        OutputMediaType =
            ImageMediaType.Cache.CreateCached(outputImageFormat, inputMediaType.Size, false, inputMediaType.PixelAR);

        _gpuToCpu =
            new BgraToGray(
                deviceWithPools.ShareDevice(),
                OutputMediaType,
                shaderCompiler,
                false);
    }

    public ImageMediaType OutputMediaType { get; }

    public ImageMediaType InputMediaType { get; }
    
#pragma warning disable CA1859 // Change method return type to improve performance
    /// <summary>
    /// The accepted formats come from BgraToGray's convert info, and Intersect keeps the caller's
    /// order.
    /// </summary>
    public static IEnumerable<ImageFormat> FilterAcceptableFormats(IEnumerable<ImageFormat> outputFormats,
        VideoFormatComparer videoFormatComparer)
    {
        var acceptedFormats = BgraToGray.ConvertInfo.CreateVideoFormats();
        return outputFormats.Intersect(acceptedFormats, videoFormatComparer);
    }
#pragma warning restore CA1859
    
    public Ref<NativeImage> Copy(DeviceContext deviceContext, IEffectTexture effectTexture)
    {
        // The passes render under the same context lock as the copies below.
        lock (deviceContext)
        {
            _gpuToCpu.SetInput(effectTexture);

            foreach (var pass in _gpuToCpu.Passes)
            {
                pass.RenderPass(deviceContext);
            }
        }
        // The list holds one staging reference per pass. The image receives a Share of it, and the
        // finally releases the list's own references, so textures already taken from the pool are
        // also returned if a later copy throws.
        var texturesWithRefs = new RefList<Texture2D>();
        try
        {
            lock (deviceContext) //device context is not thread safe
            {
                foreach (var pass in _gpuToCpu.Passes)
                {
                    var textureDescription = pass.Output.Texture.Description;
                    textureDescription.BindFlags = BindFlags.None;
                    textureDescription.CpuAccessFlags = CpuAccessFlags.Read;
                    textureDescription.Usage = ResourceUsage.Staging | ResourceUsage.Default;
                    textureDescription.OptionFlags = ResourceOptionFlags.None;

                    var texture2dCopyRef =
                        _deviceWithPools.Value.StagingTexture2DPool.GetObject(textureDescription);

                    texturesWithRefs.Add(texture2dCopyRef);

                    deviceContext.CopyResource(pass.Output.Texture, texture2dCopyRef.Value);
                }
                return new DxTextureNativeImage(deviceContext, OutputMediaType, texturesWithRefs.Share()).Own<NativeImage>();
            }
        }
        finally
        {
            texturesWithRefs.Dispose();
        }
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // The try/finally releases the device reference and marks the object disposed even if the
        // converter's Dispose throws.
        try
        {
            _gpuToCpu.Dispose();
        }
        finally
        {
            _deviceWithPools.Dispose();
            _isDisposed = true;
        }
    }
}
