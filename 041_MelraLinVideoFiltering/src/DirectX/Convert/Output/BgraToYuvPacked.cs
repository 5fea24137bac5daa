/*
 * Converts a BGRA image into a two-plane YUV output, NV12 or P010LE, using two full-screen
 * pixel-shader passes from one HLSL resource. The first pass writes luma into a full-size
 * single-channel render target. The second writes interleaved chroma into a two-channel target at
 * the subsampled size. Both passes use the same RGB-to-YUV matrix from YuvColorMatrix. A lock
 * guards the pass array in Passes, SetInput and Dispose. A caller binds the BGRA source with
 * SetInput, which hands the same textures to both passes, before running Passes.
 */
using System.Collections.Generic;
using System.Linq;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.Filtering.DirectX.Extensions;
using MelraLin.Video.FFmpeg.Extensions;
using SharpDX;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;
using Format = SharpDX.DXGI.Format;
using Lock = System.Threading.Lock;
using ColorRange = MelraLin.MotionCatalyst.DomainModel.Video.ColorRange;
using Matrix = SharpDX.Matrix;

namespace MelraLin.Video.Filtering.DirectX.Convert.Output;

public sealed class BgraToYuvPacked : IOutput
{
    /// <summary>
    /// This lists the pixel formats, color spaces and ranges the constructor accepts. The factory
    /// delegate always throws NotSupportedException.
    /// </summary>
    public static readonly ConvertInfo ConvertInfo = new(
        [ImagePixelFormatEnum.NV12, ImagePixelFormatEnum.P010LE],
        YuvColorMatrix.SupportedColorSpaces,
        [ColorRange.Full, ColorRange.Limited],
        (_, _, _) => throw new NotSupportedException()
    );
    
    public BgraToYuvPacked(Ref<Device> device, ImageMediaType outputMediaType,
        IShaderCompiler shaderCompiler)
    {
        var convertInfo = ConvertInfo;
        if (convertInfo.CanConvert(outputMediaType.ImageFormat) == false)
        {
            throw new ArgumentException("Output video format is not supported", nameof(outputMediaType));
        }

        _device = device;
        OutputMediaType = outputMediaType;
        var pixFmtInfo = outputMediaType.GetPixFmtInfo();
        // Chroma size comes from the format's subsampling shifts. For NV12 at 1920x1080 a shift of
        // 1 each way gives 960x540; an odd width such as 1921 truncates to 960.
        var uvWidth = outputMediaType.Size.Width >> pixFmtInfo.ShiftHorizontal;
        var uvHeight = outputMediaType.Size.Height >> pixFmtInfo.ShiftVertical;

        var imageFormatPixelFormat = outputMediaType.ImageFormat.PixelFormat;
        // Luma uses one channel and chroma two, at 8 bits for NV12 and 16 bits for P010LE. Any
        // other format throws with the format attached to the exception data.
        var (yCopyFormat, uvCopyFormat) = imageFormatPixelFormat switch
        {
            ImagePixelFormatEnum.NV12 => (Format.R8_UNorm, Format.R8G8_UNorm),
            ImagePixelFormatEnum.P010LE => (Format.R16_UNorm, Format.R16G16_UNorm),
            _ => throw new ArgumentOutOfRangeException(nameof(imageFormatPixelFormat),
                    "Pixel format not supported")
                .AddData(imageFormatPixelFormat, nameof(imageFormatPixelFormat))
        };

        // Both formats are checked for 2D texture and render-target support before any texture is
        // described.
        device.Value.AssertSupportsFormat(yCopyFormat,
            FormatSupport.Texture2D, FormatSupport.RenderTarget);
        device.Value.AssertSupportsFormat(uvCopyFormat,
            FormatSupport.Texture2D, FormatSupport.RenderTarget);


        var yTexture2DDescription = EffectConvert.CreateDescription(yCopyFormat,
            outputMediaType.Size.Width, outputMediaType.Size.Height, BindFlags.RenderTarget);

        var uvTexture2DDescription = EffectConvert.CreateDescription(uvCopyFormat,
            uvWidth, uvHeight, BindFlags.RenderTarget);
        
        // A single matrix is computed once and shared by both passes, so luma and chroma follow
        // the same color space and range.
        var rgbToYuvCoeffs = YuvColorMatrix.CalculateRgbToYuvMatrix(outputMediaType.ImageFormat.PixelFormat,
            outputMediaType.ImageFormat.ColorSpace, outputMediaType.ImageFormat.ColorRange, 1f, 0f);

        // The first pass renders luma at full output size; no existing texture is passed, only its
        // description.
        _passesList.Add(new BgraToYuvPackedPass(
            device.Share(),
            null,
            yTexture2DDescription,
            new YuvPassParameters
            {
                RgbToYuvCoeffs = rgbToYuvCoeffs
            },
            shaderCompiler, ResourceName, "PS_RBG_TO_Y_PLANAR"));

        // The second pass renders both chroma components into the two channels of the subsampled
        // target.
        _passesList.Add(new BgraToYuvPackedPass(
            device.Share(),
            null,
            uvTexture2DDescription,
            new YuvPassParameters
            {
                RgbToYuvCoeffs = rgbToYuvCoeffs
            },
            shaderCompiler, ResourceName, "PS_RBG_TO_UV_PACKED"));

        // The array order, luma then chroma, is the order Passes exposes.
        _passes = _passesList.ToArray();
    }

    private const string ResourceName = "DirectX.Convert.Output.BgraToYuvPacked.hlsl";

    private readonly Ref<Device> _device;

    private readonly BgraToYuvPackedPass[] _passes;
    public ImageMediaType InputMediaType { get; private set; }
    public ImageMediaType OutputMediaType { get; private set; }
    private bool _isDisposed;

    /// <summary>
    /// Repeated calls return early after the first. This object disposes the device reference given
    /// to its constructor, while each pass holds its own shared reference.
    /// </summary>
    public void Dispose()
    {
        using (_syncRoot.EnterScope())
        {
            if (_isDisposed)
            {
                return;
            }

            foreach (var pass in _passes)
            {
                pass.Dispose();
            }

            _device.Dispose();
            _isDisposed = true;
        }
    }

    /// <summary>
    /// The lock covers only the read; the live array is returned, not a copy.
    /// </summary>
    public IEffectPassDxShaderWithInputResources[] Passes
    {
        get
        {
            using var _ = _syncRoot.EnterScope();
            return _passes;
        }
    }

    /// <summary>
    /// The same source goes to both passes, so luma and chroma read the same frame. The null check
    /// runs before the lock is taken.
    /// </summary>
    public void SetInput(IEffectTexture srcTexture)
    {
        ArgumentNullException.ThrowIfNull(srcTexture);

        using (_syncRoot.EnterScope())
        {
            foreach (var pass in _passes)
            {
                pass.SetInput(srcTexture);
            }
        }
    }

    public void SetInput(IEffectTexture[] srcTextures)
    {
        ArgumentNullException.ThrowIfNull(srcTextures);

        using (_syncRoot.EnterScope())
        {
            foreach (var pass in _passes)
            {
                pass.SetInput(srcTextures);
            }
        }
    }
    
    private readonly List<BgraToYuvPackedPass> _passesList = [];
    private readonly Lock _syncRoot = new();

    /// <summary>
    /// The matrix is the only field, so equality and hashing depend on the matrix alone.
    /// </summary>
    public struct YuvPassParameters : IEquatable<YuvPassParameters>
    {
        public Matrix RgbToYuvCoeffs;

        public bool Equals(YuvPassParameters other)
        {
            return RgbToYuvCoeffs.Equals(other.RgbToYuvCoeffs);
        }

        public override bool Equals(object? obj)
        {
            if (obj is null)
                return false;
            return obj is YuvPassParameters parameters && Equals(parameters);
        }

        public override int GetHashCode()
        {
            return RgbToYuvCoeffs.GetHashCode() * 397;
        }
    }
}
