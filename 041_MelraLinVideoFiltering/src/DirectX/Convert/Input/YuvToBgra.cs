/*
 * Converts YUV video frames to RGB on the GPU: pixel formats are mapped to pixel shader entry
 * points, and a YUV-to-RGB color matrix is kept in a pixel shader constant buffer.
 * UpdateVideoFormat passes the format's pixel format, color space and range, plus the input media
 * size, to UpdateColorMatrix. That method resolves guessed details, skips unchanged inputs, and
 * otherwise recomputes the matrix and writes it to the buffer. Dispose releases the owned GPU
 * resources once.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using TelnoRen.Utilities.Ref;
using SharpDX;
using SharpDX.Direct3D11;

namespace MelraLin.Video.Filtering.DirectX.Convert.Input;

public sealed class YuvToBgra : EffectConvert
{
    private const string ResourceName = "DirectX.Convert.Input.YuvToBgra.hlsl";
    
    public static readonly ConvertInfo ConvertInfo = new(ResourceName, ConvertInputInfo.All, ConvertOutputInfo.All);
    public static readonly IReadOnlyList<ColorSpace> SupportedColorSpaces = [ColorSpace.Rec2020, ColorSpace.Rec709, ColorSpace.Smpte170M];
    public override ConvertInfo ConversionInfo => ConvertInfo;

    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }
    public override Texture2DDescription[] InputTextureConfig { get; }
    public override SamplerState SamplerState { get; }
    public override IShaderBuffer[]? VertexShaderConstantBuffers => null;
    public override IVertexSystem VertexSystem { get; }

    private readonly ShaderConstantBuffer<ColorInfo> _colorInfo;
    private readonly ShaderConstantBuffer<FormatInfo> _formatInfo;
    /// <summary>
    /// Last input used to build the matrix, starting at its default value; each new input is
    /// compared with it so an unchanged format does not rewrite the constant buffer.
    /// </summary>
    private YuvColorMatrix.Input  _colorMatrixInput;
    
    private bool _isDisposed;

    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // The finally block runs base disposal and sets the flag even if releasing a resource
        // throws, so a later call returns early instead of disposing again.
        try
        {
            VertexSystem?.Dispose();
            SamplerState.Dispose();
            _colorInfo.Dispose();
            _formatInfo.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    public override void UpdateVideoFormat(ImageFormat imageFormat)
    {
        // The size comes from the input media type, not from the image format, and contrast and
        // black keep their defaults of 1 and 0.
        UpdateColorMatrix(imageFormat.PixelFormat, imageFormat.ColorSpace, imageFormat.ColorRange, InputMediaType.Size);
    }

    /// <summary>
    /// Planar formats from 8 to 12 bits share one entry point, NV12, NV20LE and P010 use the
    /// UV-order entry, NV21 uses the VU-order entry, and the two packed 4:2:2 layouts each get
    /// their own; any other format throws with the value attached.
    /// </summary>
    private static string GetPixelShaderFunctionName(ImagePixelFormatEnum imagePixelFormatEnum)
    {
        switch (imagePixelFormatEnum)
        {
            case ImagePixelFormatEnum.YUV420P:
            case ImagePixelFormatEnum.YUV422P:
            case ImagePixelFormatEnum.YUV444P:
            case ImagePixelFormatEnum.YUV440P:
            case ImagePixelFormatEnum.YUV411P:
            case ImagePixelFormatEnum.YUV420P9LE:
            case ImagePixelFormatEnum.YUV422P9LE:
            case ImagePixelFormatEnum.YUV444P9LE:
            case ImagePixelFormatEnum.YUV420P10LE:
            case ImagePixelFormatEnum.YUV422P10LE:
            case ImagePixelFormatEnum.YUV444P10LE:
            case ImagePixelFormatEnum.YUV420P12LE:
            case ImagePixelFormatEnum.YUV422P12LE:
            case ImagePixelFormatEnum.YUV444P12LE:
                return "PS_PLANARYUV_TO_RGB";
            
            case ImagePixelFormatEnum.NV20LE:
            case ImagePixelFormatEnum.NV12:
            case ImagePixelFormatEnum.P010:
                return "PS_NV_UV_TO_RGB";
            
            case ImagePixelFormatEnum.NV21:
                return "PS_NV_VU_TO_RGB";
            
            case ImagePixelFormatEnum.YUYV422:
                return "PS_YUYV422_TO_RGB";

            case ImagePixelFormatEnum.UYVY422:
                return "PS_UYVY422_TO_RGB";
            
            default:
                throw new ArgumentOutOfRangeException(nameof(imagePixelFormatEnum), "Pixel format not supported").AddData(imagePixelFormatEnum);
        }
    }

    private void UpdateColorMatrix(ImagePixelFormatEnum pixelFormat, ColorSpace colorSpace, ColorRange colorRange, Size size, float contrast = 1.0f, float black = 0.0f)
    {
        // May overwrite colorSpace and colorRange through ref using the frame size, so it must run
        // before the input is built; both the change check and the matrix then use the resolved
        // values.
        pixelFormat.GuessDetails(size, ref colorSpace, ref colorRange);

        var imageFormatDetails = new YuvColorMatrix.Input(pixelFormat, colorSpace, colorRange, contrast, black);

        if (_colorMatrixInput.Equals(imageFormatDetails))
        {
            return;
        }
        
        _colorMatrixInput = imageFormatDetails;
        var colorMatrix = YuvColorMatrix.CalculateYuvToRgbMatrix(imageFormatDetails);
        _colorInfo.Value = new ColorInfo(colorMatrix);
    }

    /// <summary>
    /// Sequential layout keeps the matrix as the struct's only field in declared order for copying
    /// into the constant buffer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private readonly struct ColorInfo(Matrix colorMatrix) : IEquatable<ColorInfo>
    {
        private readonly Matrix ColorMatrix = colorMatrix;

        public bool Equals(ColorInfo other)
        {
            return ColorMatrix.Equals(other.ColorMatrix);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }
            
            return obj is ColorInfo other && Equals(other);
        }

        public override int GetHashCode()
        {
            return ColorMatrix.GetHashCode();
        }
    }

    /// <summary>
    /// Two Vector2 fields make 16 bytes, the size unit of Direct3D constant buffers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct FormatInfo : IEquatable<FormatInfo>
    {
        // ReSharper disable once InconsistentNaming
        public Vector2 StepXy;
        /// <summary>
        /// Only pads the struct to 16 bytes; equality and hashing ignore it.
        /// </summary>
        public Vector2 Unused;

        public bool Equals(FormatInfo other)
        {
            return StepXy.Equals(other.StepXy);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }
            
            return obj is FormatInfo other && Equals(other);
        }

        public override int GetHashCode()
        {
            return StepXy.GetHashCode();
        }
    }
}
