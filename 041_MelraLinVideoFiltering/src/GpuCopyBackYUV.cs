/*
 * Converts a rendered BGRA effect texture to YUV on the GPU and reads the result back through
 * CPU-readable staging textures. The constructor settles the output format, then picks a packed or
 * a planar converter, trying packed first. Copy renders every converter pass under the context
 * lock. In a second locked block it copies each pass output into a pooled staging texture and
 * wraps that list in a DxTextureNativeImage. The device reference feeds the staging pool and is
 * released by Dispose after the converter.
 */
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.Filtering.DirectX.Convert.Output;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using TelnoRen.Utilities.Ref;
using Device = SharpDX.Direct3D11.Device;

namespace MelraLin.Video.Filtering;

internal sealed class GpuCopyBackYUV : IGpuCopyBack
{
    private readonly Ref<DeviceWithPools> _deviceWithPools;
    private bool _isDisposed;
    /// <summary>
    /// Packed or planar converter chosen in the constructor; its Passes list drives both the
    /// rendering and the readback in Copy.
    /// </summary>
    private readonly IOutput _gpuToCpuYuv;

    public GpuCopyBackYUV(
        Ref<DeviceWithPools> deviceWithPools, ImageMediaType inputMediaType, 
        ImageFormat requestedOutputImageFormat, IShaderCompiler shaderCompiler)
    {
        ArgumentNullException.ThrowIfNull(inputMediaType);
        InputMediaType = inputMediaType;
        _deviceWithPools = deviceWithPools;

        var outputColorRange = requestedOutputImageFormat.ColorRange;
        var outputColorSpace = requestedOutputImageFormat.ColorSpace;
        var pixelFormat = requestedOutputImageFormat.PixelFormat;
        
        // Color space and range are passed by reference so they can be filled in from the pixel
        // format and frame size before the output format is built.
        VideoFormatExtensions.GuessDetails(
            pixelFormat, InputMediaType.Size, 
            ref outputColorSpace, 
            ref outputColorRange);
        
        var imageFormatNew = new ImageFormat(
            pixelFormat, 
            outputColorRange, 
            outputColorSpace);
        
        // The output is marked not flipped, whatever the input media type says.
        OutputMediaType = ImageMediaType.Cache.CreateCached(
            imageFormatNew,
            inputMediaType.Size,
            false,
            inputMediaType.PixelAR);

        // Converter choice tests the requested format, not the adjusted one; a format neither
        // converter accepts reaches the NotSupportedException below.
        if (BgraToYuvPacked.ConvertInfo.CanConvert(requestedOutputImageFormat))
        {
            _gpuToCpuYuv = new BgraToYuvPacked(
                _deviceWithPools.ShareDevice(), OutputMediaType,shaderCompiler);
            return;
        }

        if (BgraToYuvPlanar.ConvertInfo.CanConvert(requestedOutputImageFormat))
        {
            _gpuToCpuYuv = new BgraToYuvPlanar(_deviceWithPools.ShareDevice(), OutputMediaType,shaderCompiler);
            return;
        }

        throw new NotSupportedException(
                "Output video format is not supported")
            .AddData(requestedOutputImageFormat, nameof(requestedOutputImageFormat));
    }
    public ImageMediaType OutputMediaType { get; }
    public ImageMediaType InputMediaType { get; }

    public static IEnumerable<ImageFormat> FilterAcceptableFormats(
        IEnumerable<ImageFormat> outputFormats, 
        IEqualityComparer<ImageFormat> comparer)
    {
        // Candidates are matched against every format the planar and packed converters report they
        // can produce.
        var otherFormats = BgraToYuvPlanar.ConvertInfo.CreateVideoFormats().Concat(
            BgraToYuvPacked.ConvertInfo.CreateVideoFormats());
        return outputFormats
            .Intersect(otherFormats, comparer);
    }

    public Ref<NativeImage> Copy(DeviceContext deviceContext, IEffectTexture effectTexture)
    {
        // Every pass renders before any readback starts. The staging copies below read the outputs
        // of these passes. The passes render under the same context lock as the copies.
        lock (deviceContext)
        {
            _gpuToCpuYuv.SetInput(effectTexture);

            foreach (var pass in _gpuToCpuYuv.Passes)
                pass.RenderPass(deviceContext);
        }

        const ResourceUsage finalTextureUsage = ResourceUsage.Staging;
        const BindFlags finalTextureBind = 0;
        const CpuAccessFlags finalTextureCpuAccess = CpuAccessFlags.Read;
        const ResourceOptionFlags finalTextureOption = ResourceOptionFlags.None;
        
        using var stagingTexturesRef = new RefList<Texture2D>();
        lock (deviceContext) // Do not touch deviceContext while executing pass
        {
            // Each pass gets one staging texture with the size and format of its output but
            // staging usage, CPU read access and no bind or option flags, the shape Direct3D 11
            // requires for a CPU-readable copy target.
            foreach (var pass in _gpuToCpuYuv.Passes)
            {
                var outDescription = pass.Output.Texture.Description;
                outDescription.BindFlags = finalTextureBind;
                outDescription.CpuAccessFlags = finalTextureCpuAccess;
                outDescription.Usage = finalTextureUsage;
                outDescription.OptionFlags = finalTextureOption;

                var stagingTextureItemRef = _deviceWithPools.Value.StagingTexture2DPool.GetObject(outDescription);
                stagingTexturesRef.Add(stagingTextureItemRef);
                
                // Source: pass.Output.Texture is Default usage (GPU write target)
                // Destination: Staging usage (CPU-readable)
                deviceContext.CopyResource(pass.Output.Texture, stagingTextureItemRef.Value);
            }
        
            // The image receives stagingTexturesRef.Share(), while the using declaration releases
            // the local list when the method returns.
            var textureNativeImage = new DxTextureNativeImage(deviceContext, OutputMediaType, stagingTexturesRef.Share());
            return textureNativeImage.Own<NativeImage>();
        }
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // The device reference is disposed in finally, so it is released even if disposing the
        // converter throws.
        try
        {
            _gpuToCpuYuv.Dispose();
        }
        finally
        {
            _deviceWithPools.Dispose();
            _isDisposed = true;
        }
    }
}
