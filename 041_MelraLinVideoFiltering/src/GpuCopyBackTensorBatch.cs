/*
 * Normalizes a batch of equal-size GPU textures into a single BFLOAT16 tensor with a compute
 * shader and copies the result buffer back for CPU reading. The constructor builds
 * BgraToTensorCompute on a shared device reference and uploads the size, batch size and
 * normalization values, which UpdateParameters can later replace. Copy validates the batch and
 * renders under the device-context lock. It then copies the compute output buffer into a pooled
 * staging buffer and returns it as a DxBufferNativeImage that also holds the device reference.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.Filtering.DirectX.Convert;
using MelraLin.Video.Filtering.DirectX.Convert.Output;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.Windows;
using SharpDX;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;
using ConvertInfo = MelraLin.Video.Filtering.DirectX.Convert.ConvertInfo;

namespace MelraLin.Video.Filtering;

public sealed class GpuCopyBackTensorBatch : IDisposable, IGpuCopyBack
{
    /// <summary>
    /// The conversion delegate is never used; the info only lists the accepted output formats
    /// for the filtering.
    /// </summary>
    public static readonly ConvertInfo ConvertInfo = new(
        [ImagePixelFormatEnum.BFLOAT16],
        [ColorSpace.BT709],
        [ColorRange.Full],
        (_, _, _) => throw new NotSupportedException());

    private readonly BgraToTensorCompute _compute;

    private readonly Ref<DeviceWithPools> _deviceWithPools;

    private bool _isDisposed;

    public GpuCopyBackTensorBatch(
        Ref<DeviceWithPools> deviceWithPools,
        ImageMediaType inputMediaType,
        ImageFormat outputImageFormat,
        IShaderCompiler shaderCompiler,
        VideoNormalizationFilter? filter,
        uint batchSize)
    {
        ArgumentNullException.ThrowIfNull(inputMediaType);

        InputMediaType = inputMediaType;
        // The unsigned batch size is stored as int so Copy can compare it with array lengths.
        BatchSize = (int)batchSize;
        _deviceWithPools = deviceWithPools;
        var normalizationFilter = filter ?? VideoNormalizationFilter.Default;

        // If the compute object cannot be built, this extra device reference is released here;
        // once the object is built, a parameter failure is handled by disposing the compute object
        // instead.
        var deviceRef = _deviceWithPools.ShareDevice();
        try
        {
            _compute = new BgraToTensorCompute(
                deviceRef,
                shaderCompiler,
                inputMediaType,
                outputImageFormat,
                batchSize);
        }
        catch
        {
            deviceRef.Dispose();
            throw;
        }

        try
        {
            UpdateParameters(normalizationFilter);
        }
        catch
        {
            _compute.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Sends the input width and height, the batch size, and the filter's Subtract and Divide as
    /// four-component vectors to the compute shader; for a 1920x1080 input and batch 1, the size
    /// vector is (1920, 1080).
    /// </summary>
    public void UpdateParameters(VideoNormalizationFilter normalizationFilter)
    {
        _compute.UpdateParameters(
            new Vector2(InputMediaType.Size.Width, InputMediaType.Size.Height),
            (uint)BatchSize,
            new Vector4(normalizationFilter.Subtract.X, normalizationFilter.Subtract.Y, normalizationFilter.Subtract.Z,
                normalizationFilter.Subtract.W),
            new Vector4(normalizationFilter.Divide.X, normalizationFilter.Divide.Y, normalizationFilter.Divide.Z,
                normalizationFilter.Divide.W));
    }

    public ImageMediaType InputMediaType { get; }

#pragma warning disable CA1859 // Use concrete types when possible for improved performance
    /// <summary>
    /// The single-texture form wraps its input in a one-element array, so it passes the length
    /// check only when BatchSize is 1.
    /// </summary>
    public Ref<NativeImage> Copy(DeviceContext deviceContext, IEffectTexture effectTexture) =>
#pragma warning restore CA1859
        Copy(deviceContext, [effectTexture]);

    public int BatchSize { get; }

    public ImageMediaType OutputMediaType => _compute.OutputMediaType;

    public static IEnumerable<ImageFormat> FilterAcceptableFormats(IEnumerable<ImageFormat> outputFormats,
        IEqualityComparer<ImageFormat> comparer)
    {
        var acceptedFormats = ConvertInfo.CreateVideoFormats();
        return outputFormats.Intersect(acceptedFormats, comparer);
    }

    public Ref<NativeImage> Copy(DeviceContext deviceContext, IEffectTexture[] effectTextures)
    {
        // Every call must supply exactly BatchSize textures, each with exactly the input size; a
        // mismatch throws before anything is rendered.
        ArgumentOutOfRangeException.ThrowIfNotEqual(effectTextures.Length, BatchSize);
        foreach (var t in effectTextures)
        {
            ArgumentOutOfRangeException.ThrowIfNotEqual(t.Size, InputMediaType.Size);
        }

        // The compute pass renders under the same context lock as the copy below.
        lock (deviceContext)
        {
            _compute.SetInput(effectTextures);

            _compute.Render(deviceContext);
        }
        
        // The staging buffer matches the compute output buffer byte for byte and allows CPU reads
        // only.
        var bufferDescription = new BufferDescription
        {
            BindFlags = BindFlags.None,
            CpuAccessFlags = CpuAccessFlags.Read,
            OptionFlags = ResourceOptionFlags.None,
            SizeInBytes = _compute.OutputBuffer.Description.SizeInBytes,
            Usage = ResourceUsage.Staging
        };

        var bufferRef = _deviceWithPools.Value.StagingBufferPool.GetObject(bufferDescription);

        // For a buffer the region is one-dimensional: left 0 to right SizeInBytes covers every
        // byte, and the unit top-bottom and front-back ranges keep the region from being empty.
        var region = new ResourceRegion(
            left: 0,
            right: _compute.OutputBuffer.Description.SizeInBytes,
            top: 0,
            bottom: 1,
            front: 0,
            back: 1
        );

        // This copy is taken under the device-context lock, as in the texture paths.
        lock (deviceContext)
        {
            deviceContext.CopySubresourceRegion(
                source: _compute.OutputBuffer,
                sourceSubresource: 0,
                sourceRegion: region,
                destination: bufferRef.Value,
                0,
                dstX: 0,
                dstY: 0,
                dstZ: 0
            );
        }

        // OwnWithDep attaches the device reference as a dependency of the returned image,
        // alongside the staging buffer it now owns.
        return new DxBufferNativeImage(
                OutputMediaType,
                _deviceWithPools.Value.Device.ImmediateContext,
                _compute.OutputImageSize,
                OutputMediaType.ImageFormat.PixelFormat,
                bufferRef)
            .OwnWithDep<NativeImage, DeviceWithPools>(_deviceWithPools);
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // The finally releases the device reference even if the compute object's Dispose throws.
        try
        {
            _compute.Dispose();
        }
        finally
        {
            _deviceWithPools.Dispose();
            _isDisposed = true;
        }
    }
}
