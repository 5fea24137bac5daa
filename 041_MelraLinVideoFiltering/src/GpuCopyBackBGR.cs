/*
 * Converts a GPU effect texture to packed 8-bit BGR and reads it back into CPU memory as a
 * NativeImage. The output media type takes the requested pixel format but keeps the input's range,
 * color space, size and aspect ratio. Copy renders every conversion pass, copies each pass output
 * into a pooled staging texture and maps those textures as the planes of the returned image. The
 * instance owns its device reference and releases it after the converter on Dispose.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using MelraLin.Video.Core;
using MelraLin.Utils.Types;
using SharpDX.Direct3D11;
using System.Collections.Immutable;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.Filtering.DirectX.Convert.Output;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Filtering;

public sealed class GpuCopyBackBGR : IGpuCopyBack
{
    private readonly Ref<DeviceWithPools> _deviceWithPools;
    private readonly BgraToBgrU8Packed _gpuToCpu;
    private bool _isDisposed;

    public GpuCopyBackBGR(Ref<DeviceWithPools> deviceWithPools, ImageMediaType inputMediaType, ImageFormat requestedOutputImageFormat, IShaderCompiler shaderCompiler)
    {
        ArgumentNullException.ThrowIfNull(inputMediaType, nameof(inputMediaType));
        
        InputMediaType = inputMediaType;
        _deviceWithPools = deviceWithPools;
        // Only the pixel format comes from the request; range and color space stay those of the
        // input.
        var outputImageFormat = new ImageFormat(requestedOutputImageFormat.PixelFormat, inputMediaType.ImageFormat.ColorRange, inputMediaType.ImageFormat.ColorSpace);
            
        OutputMediaType =
            ImageMediaType.Cache.CreateCached(outputImageFormat, inputMediaType.Size, isFlipped: false,
                dar: inputMediaType.PixelAR);

        _gpuToCpu = new BgraToBgrU8Packed(_deviceWithPools.ShareDevice(), OutputMediaType, shaderCompiler, false);
    }

    public ImageMediaType OutputMediaType { get; }
    public ImageMediaType InputMediaType { get; }

    public static IEnumerable<ImageFormat> FilterAcceptableFormats(IEnumerable<ImageFormat> outputFormats, VideoFormatComparer videoFormatComparer)
    {
        // A requested format is kept only if the converter can produce it, with matches decided by
        // the given comparer.
        var copyBackOutputFormats = BgraToBgrU8Packed.ConvertInfo.CreateVideoFormats();

        return outputFormats.Intersect(copyBackOutputFormats, videoFormatComparer);
    }

    public Ref<NativeImage> Copy(DeviceContext deviceContext, IEffectTexture effectTexture)
    {
        // All passes render before any copy, so each pass output holds its result when it is
        // copied. They render under the same context lock as the copies.
        lock (deviceContext)
        {
            _gpuToCpu.SetInput(effectTexture);

            foreach (var pass in _gpuToCpu.Passes)
            {
                pass.RenderPass(deviceContext);
            }
        }
        {
            var producedTextures = new RefList<Texture2D>();

            try
            {
                lock (deviceContext)
                {
                    foreach (var pass in _gpuToCpu.Passes)
                    {
                        var description = pass.Output.Texture.Description;

                        // The pass output's size and format are kept, but the copy target becomes
                        // a CPU-readable staging texture with no bind or option flags, which is
                        // the form the CPU can map.
                        description.BindFlags = BindFlags.None;
                        description.CpuAccessFlags = CpuAccessFlags.Read;
                        description.Usage = ResourceUsage.Staging;
                        description.OptionFlags = ResourceOptionFlags.None;

                        var stagingTexture = _deviceWithPools.Value.StagingTexture2DPool.GetObject(description);

                        // Each staging texture joins the list before the copy, so if a copy fails
                        // the finally still releases it.
                        producedTextures.Add(stagingTexture);
                        deviceContext.CopyResource(pass.Output.Texture, stagingTexture.Value);
                    }

                    // The image receives its own share of the list. Disposing producedTextures in
                    // the finally then leaves the textures held only by the image.
                    return Ref.Own<NativeImage>(new DxTextureNativeImage(deviceContext, OutputMediaType, producedTextures.Share()));
                }
            }
            finally
            {
                producedTextures.Dispose();
            }
        }
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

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
