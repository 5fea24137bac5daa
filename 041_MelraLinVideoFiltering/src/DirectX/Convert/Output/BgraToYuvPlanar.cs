/*
 * Converts an image to planar YUV on the GPU with three shader passes, one per output plane. The
 * passes share the device and one RGB-to-YUV matrix. The constructor checks the requested output
 * against ConvertInfo. CreatePasses then works out the plane sizes and the texture format and
 * fills the list, which is copied into a fixed array. SetInput hands the same source to every
 * pass, and callers read the Passes array. One lock orders SetInput, Passes and Dispose, and
 * Dispose releases each pass before this object's device reference.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.FFmpeg.Extensions;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.Filtering.DirectX.Extensions;
using MelraLin.Utils;
using SharpDX;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;
using Format = SharpDX.DXGI.Format;
using Lock = System.Threading.Lock;

namespace MelraLin.Video.Filtering.DirectX.Convert.Output;

public sealed class BgraToYuvPlanar : IOutput
{
    private const string ResourceName = "DirectX.Convert.Output.BgraToYuvPlanar.hlsl";

    /// <summary>
    /// Twelve accepted (input, output) pairs. Each of three inputs (Bgra32, YUV420P10LE,
    /// YUV422P12LE) maps to four planar outputs. CanConvert against this list decides whether the
    /// constructor throws.
    /// </summary>
    public static readonly ConvertInfo ConvertInfo = new(
        new [] {
                new Pair<ImagePixelFormatEnum, ImagePixelFormatEnum>(
                    ImagePixelFormatEnum.Bgra32, 
                    ImagePixelFormatEnum.Yuv420P
                ),
                new Pair<ImagePixelFormatEnum, ImagePixelFormatEnum>(
                    ImagePixelFormatEnum.YUV420P10LE, 
                    ImagePixelFormatEnum.Yuv420P
                ),
                new Pair<ImagePixelFormatEnum, ImagePixelFormatEnum>(
                    ImagePixelFormatEnum.YUV422P12LE, 
                    ImagePixelFormatEnum.Yuv420P
                ),
                new Pair<ImagePixelFormatEnum, ImagePixelFormatEnum>(
                    ImagePixelFormatEnum.Bgra32, 
                    ImagePixelFormatEnum.Yuv420P10
                ),
                new Pair<ImagePixelFormatEnum, ImagePixelFormatEnum>(
                    ImagePixelFormatEnum.YUV420P10LE, 
                    ImagePixelFormatEnum.Yuv420P10
                ),
                new Pair<ImagePixelFormatEnum, ImagePixelFormatEnum>(
                    ImagePixelFormatEnum.YUV422P12LE, 
                    ImagePixelFormatEnum.Yuv420P10
                ),
                new Pair<ImagePixelFormatEnum, ImagePixelFormatEnum>(
                    ImagePixelFormatEnum.Bgra32, 
                    ImagePixelFormatEnum.Yuv422P10
                ),
                new Pair<ImagePixelFormatEnum, ImagePixelFormatEnum>(
                    ImagePixelFormatEnum.YUV420P10LE, 
                    ImagePixelFormatEnum.Yuv422P10
                ),
                new Pair<ImagePixelFormatEnum, ImagePixelFormatEnum>(
                    ImagePixelFormatEnum.YUV422P12LE, 
                    ImagePixelFormatEnum.Yuv422P10
                ),
                new Pair<ImagePixelFormatEnum, ImagePixelFormatEnum>(
                    ImagePixelFormatEnum.Bgra32, 
                    ImagePixelFormatEnum.Yuv444P10
                ),
                new Pair<ImagePixelFormatEnum, ImagePixelFormatEnum>(
                    ImagePixelFormatEnum.YUV420P10LE, 
                    ImagePixelFormatEnum.Yuv444P10
                ),
                new Pair<ImagePixelFormatEnum, ImagePixelFormatEnum>(
                    ImagePixelFormatEnum.YUV422P12LE, 
                    ImagePixelFormatEnum.Yuv444P10
                )
            }
    );

    /// <summary>
    /// The device reference this object holds; Dispose releases it after all passes.
    /// </summary>
    private readonly Ref<Device> _device;

    /// <summary>
    /// Filled only while the constructor runs, then copied into _passes.
    /// </summary>
    private readonly List<BgraToYuvPlanarPass> _passesList = [];
    /// <summary>
    /// Index 0 writes channel 0 at full frame size; indexes 1 and 2 write channels 1 and 2 at the
    /// subsampled plane size.
    /// </summary>
    private readonly BgraToYuvPlanarPass[] _passes;
    private readonly Lock _syncRoot = new();
    private readonly IShaderCompiler _shaderCompiler;
    /// <summary>
    /// Checked under the lock, so a second Dispose call returns without releasing anything twice.
    /// </summary>
    private bool _isDisposed;

    public void Dispose()
    {
        using (_syncRoot.EnterScope())
        {
            if (_isDisposed)
            {
                return;
            }

            // Passes are released first, while this object still holds its own device reference.
            foreach (var pass in _passes)
            {
                pass.Dispose();
            }

            _device.Dispose();
            _isDisposed = true;
        }
    }

    public BgraToYuvPlanar(
        Ref<Device> device,
        ImageMediaType outputMediaType,
        IShaderCompiler shaderCompiler)
    {
        _device = device;
        _shaderCompiler = shaderCompiler;

        // Validation runs before any GPU resource is made, so an unsupported format throws
        // ArgumentException with no passes created.
        if (!ConvertInfo.CanConvert(outputMediaType.ImageFormat))
        {
            throw new ArgumentException("Output video format is not supported", nameof(outputMediaType));
        }

        OutputMediaType = outputMediaType;
        CreatePasses(outputMediaType);
        _passes = _passesList.ToArray();
    }

    public ImageMediaType InputMediaType { get; private set; }
    public ImageMediaType OutputMediaType { get; private set; }
    /// <summary>
    /// Returns the stored array itself, not a copy; the lock only orders this read against SetInput
    /// and Dispose.
    /// </summary>
    public IEffectPassDxShaderWithInputResources[] Passes
    {
        get
        {
            lock (_syncRoot)
            {
                return _passes;
            }
        }
    }

    private void CreatePasses(ImageMediaType mediaType)
    {
        var pfInfo = mediaType.GetPixFmtInfo();

        // Shifting by the format's subsampling gives the channel 1 and 2 plane size. If both
        // shifts are 1, a 1920x1080 frame gives 960x540 planes; a shift of 0 keeps the full size.
        int w = mediaType.Size.Width >> pfInfo.ShiftHorizontal;
        int h = mediaType.Size.Height >> pfInfo.ShiftVertical;
        // 8-bit output uses one-byte R8_UNorm planes, and the three 10-bit outputs use 16-bit
        // R16_UNorm planes. These are the four outputs listed in ConvertInfo; anything else
        // throws.
        Format format = mediaType.ImageFormat.PixelFormat switch
        {
            ImagePixelFormatEnum.Yuv420P => Format.R8_UNorm,
            ImagePixelFormatEnum.Yuv420P10 or ImagePixelFormatEnum.Yuv422P10
            or ImagePixelFormatEnum.Yuv444P10 => Format.R16_UNorm,
            _ => throw new ArgumentOutOfRangeException(nameof(mediaType.ImageFormat.PixelFormat), "Pixel format not supported")
        };

        // Fails early if the device cannot use the chosen format both as a 2D texture and as a
        // render target.
        _device.Value.AssertSupportsFormat(format, FormatSupport.Texture2D, FormatSupport.RenderTarget);

        // Despite the name, texInput is the full-size target for channel 0; texOutput is the
        // subsampled target for channels 1 and 2.
        var texInput = EffectConvert.CreateDescription(format, mediaType.Size.Width, mediaType.Size.Height);
        var texOutput = EffectConvert.CreateDescription(format, w, h);

        ColorSpace colorSpace = mediaType.ImageFormat.ColorSpace;
        // An unknown color space is guessed from the pixel format and the frame size before the
        // matrix is built.
        if (colorSpace == ColorSpace.Unknown)
        {
            colorSpace = mediaType
                .ImageFormat
                .PixelFormat
                .GuessColorSpace(mediaType.Size);
        }

        // Computed once and shared by all three passes, so the planes agree on color space and
        // range.
        var matrix = YuvColorMatrix.CalculateRgbToYuvMatrix(mediaType.ImageFormat.PixelFormat, colorSpace,
            mediaType.ImageFormat.ColorRange);

        // All three passes use the same shader entry points. They differ only in Channel and in
        // their target texture size.
        _passesList.Add(new BgraToYuvPlanarPass(_device.Share(), texInput, new YuvPassParameters()
        {
            RgbToYuvCoeffs = matrix, Channel = 0
        }, ResourceName, shaderCompiler: _shaderCompiler, pixelShaderFunctionName: "PS_RBG_TO_YUV_PLANAR", vertexShaderFunctionName: "VS"));

        _passesList.Add(new BgraToYuvPlanarPass(_device.Share(), texOutput, new YuvPassParameters()
        {
            RgbToYuvCoeffs = matrix, Channel = 1
        }, ResourceName, shaderCompiler: _shaderCompiler, pixelShaderFunctionName: "PS_RBG_TO_YUV_PLANAR", vertexShaderFunctionName: "VS"));

        _passesList.Add(new BgraToYuvPlanarPass(_device.Share(), texOutput, new YuvPassParameters()
        {
            RgbToYuvCoeffs = matrix, Channel = 2
        }, ResourceName, shaderCompiler: _shaderCompiler, pixelShaderFunctionName: "PS_RBG_TO_YUV_PLANAR", vertexShaderFunctionName: "VS"));
    }

    /// <summary>
    /// Every plane pass receives the same full source, and its Channel picks what it writes. A null
    /// source throws before the lock is taken.
    /// </summary>
    public void SetInput(IEffectTexture srcTexture)
    {
        ArgumentNullException.ThrowIfNull(srcTexture, nameof(srcTexture));

        lock (_syncRoot)
        {
            foreach (var plane in _passes)
            {
                plane.SetInput(srcTexture);
            }
        }
    }

    /// <summary>
    /// Same as the single-texture overload, but the whole array is handed to each pass.
    /// </summary>
    public void SetInput(IEffectTexture[] srcTextures)
    {
        ArgumentNullException.ThrowIfNull(srcTextures, nameof(srcTextures));

        lock (_syncRoot)
        {
            foreach (var plane in _passes)
            {
                plane.SetInput(srcTextures);
            }
        }
    }

    /// <summary>
    /// Uploaded as a constant buffer: the 4x4 float matrix (64 bytes), Channel (4) and Unused (12)
    /// total 80 bytes, a multiple of 16 as Direct3D 11 constant buffers require.
    /// </summary>
    public struct YuvPassParameters : IEquatable<YuvPassParameters>
    {
        public Matrix RgbToYuvCoeffs;
        public int Channel;
        public Vector3 Unused;

        public bool Equals(YuvPassParameters other)
        {
            // Unused is left out, so two values differing only in padding compare equal.
            return RgbToYuvCoeffs.Equals(other.RgbToYuvCoeffs) && Channel == other.Channel;
        }

        public override bool Equals(object? obj)
        {
            if (obj is null) return false;
            return obj is YuvPassParameters other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Mixes the matrix hash with Channel using the multiplier 397, consistent with Equals
            // ignoring Unused.
            return (RgbToYuvCoeffs.GetHashCode() * 397) ^ Channel;
        }
    }
}
