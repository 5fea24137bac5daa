/*
 * Converts a GPU texture into a tensor-layout CPU image with the BgraToTensor shader, applying a
 * per-channel subtract and divide normalization set once in the constructor. Copy binds and
 * renders the texture, then copies every pass output into a pooled staging texture, each step
 * under the device-context lock. It hands the list of staging textures to a DxTextureNativeImage.
 * Dispose releases the shader object and then the device reference, once.
 */
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.Filtering.DirectX.Convert.Output;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.Windows;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Filtering;

public sealed class GpuCopyBackTensor : IGpuCopyBack
{
    private readonly Ref<DeviceWithPools> _deviceWithPools;
    private readonly BgraToTensor _gpuToCpu; 
    private bool _isDisposed;

    public GpuCopyBackTensor(
        Ref<DeviceWithPools> deviceWithPools,
        ImageMediaType inputMediaType,
        ImageFormat outputImageFormat,
        IShaderCompiler shaderCompiler,
        VideoNormalizationFilter? filter)
    {
        ArgumentNullException.ThrowIfNull(inputMediaType);

        InputMediaType = inputMediaType;
        _deviceWithPools = deviceWithPools;
        // The output keeps the input size and pixel aspect ratio but is never flipped.
        OutputMediaType = ImageMediaType.Cache.CreateCached(outputImageFormat, inputMediaType.Size, false, inputMediaType.PixelAR);

        // A null filter falls back to VideoNormalizationFilter.Default before its vectors are
        // read.
        filter ??= VideoNormalizationFilter.Default;

        var s = filter.Subtract;
        var d = filter.Divide;
        
        // The parameters copy the input width and height and the four channels of the filter's
        // Subtract and Divide vectors; they are set here and Copy does not change them.
        _gpuToCpu =
            new BgraToTensor(
                deviceWithPools.ShareDevice(),
                OutputMediaType,
                shaderCompiler,
                false)
            {
                Parameters =
                {
                    Value = new BgraToTensor.Params
                    {
                        Size = new SharpDX.Vector2(inputMediaType.Size.Width, inputMediaType.Size.Height),
                        Subtract = new SharpDX.Vector4(s.X, s.Y, s.Z, s.W),
                        Divide = new SharpDX.Vector4(d.X, d.Y, d.Z, d.W),
                    }
                }
            };
    }

    public ImageMediaType OutputMediaType { get; }

    public ImageMediaType InputMediaType { get; }

#pragma warning disable CA1859 // Change method return type to improve performance
    /// <summary>
    /// The accepted formats come from BgraToTensor's convert info, and the caller's order is kept.
    /// </summary>
    public static IEnumerable<ImageFormat> FilterAcceptableFormats(IEnumerable<ImageFormat> outputFormats,
        IEqualityComparer<ImageFormat> comparer)
    {
        var acceptedFormats = BgraToTensor.ConvertInfo.CreateVideoFormats();
        return outputFormats.Intersect(acceptedFormats, comparer);
    }
#pragma warning restore CA1859
    
    public Ref<NativeImage> Copy(DeviceContext deviceContext, IEffectTexture effectTexture)
    {
        // The passes render under the same context lock as the copies below.
        lock (deviceContext)
        {
            _gpuToCpu.SetInput(effectTexture);

            _gpuToCpu.Render(deviceContext, effectTexture);
        }
        // Unlike the gray path, the list itself is passed to the image without Share, so the image
        // takes over releasing every staging texture.
        var texturesWithRefs = new RefList<Texture2D>();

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
        }

        return new DxTextureNativeImage(deviceContext, OutputMediaType, texturesWithRefs).Own<NativeImage>();
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // The finally releases the device reference even if the shader object's Dispose throws.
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
