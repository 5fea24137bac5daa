/*
 * Converts YUV video frames to RGB on the GPU with Direct3D 11 through SharpDX. Each frame enters
 * through the overriding CopySampleToGpu. That method checks the frame's pixel format against the
 * configured input and rebuilds the YUV-to-RGB matrix in a constant buffer when the color
 * parameters change. It then uploads one, two or three image planes into the textures behind the
 * pixel shader resources. The number of planes follows the format group: planar formats use three
 * textures, NV12, NV21 and P010 use two, and packed 4:2:2 formats use one. The same groups pick
 * the pixel shader entry point name.
 */
using System;
using System.Collections.Generic;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Utils;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using SharpDX;
using SharpDX.Direct3D11;
using Resource = MelraLin.Utils.Resources.Resource;
using Size = MelraLin.Utils.Types.Size;

namespace MelraLin.Video.Filtering.DirectX.Convert;

public sealed class YuvToBgra : EffectConvert
{
    public static readonly ConvertInfo ConvertInfo;
    public static readonly IReadOnlyList<ColorSpace> SupportedColorSpaces;
    private const string ResourceName = "DirectX.Convert.YuvToBgra.hlsl";
    private readonly ShaderConstantBuffer<ColorInfo> _colorInfo;
    private readonly ShaderConstantBuffer<FormatInfo> _formatInfo;
    private readonly SamplerStateDescription _samplerStateDescription;
    private readonly Texture2D _texture0;
    private readonly Texture2D _texture1;
    private readonly Texture2D _texture2;
    private readonly ShaderResourceView _textureView0;
    private readonly ShaderResourceView _textureView1;
    private readonly ShaderResourceView _textureView2;
    /// <summary>
    /// Holds the color parameters last used to build the matrix. UpdateColorMatrix compares against
    /// it, so an unchanged setup neither rebuilds the matrix nor rewrites the constant buffer.
    /// </summary>
    private YuvColorMatrix.Input _colorMatrixInput;
    private bool _isDisposed;

    public override ConvertInfo ConversionInfo => ConvertInfo;

    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }

    public override ShaderResourceView[] PixelShaderResources { get; }

    public override SamplerState SamplerState { get; }
    /// <summary>
    /// No vertex-stage constant buffers or resources are supplied; only the pixel stage gets
    /// inputs.
    /// </summary>
    public override IShaderBuffer[] VertexShaderConstantBuffers => null;
    public override ShaderResourceView[] VertexShaderResources => null;
    public override IVertexSystem VertexSystem { get; }
    
    public override void Dispose()
    {
        // Repeat calls return at once, so each resource is released only once.
        if (_isDisposed) return;

        try
        {
            // Texture and view 0 are disposed without a null check. Slots 1 and 2 and the vertex
            // system use ?. and so tolerate being null, which fits formats that fill fewer slots.
            _texture0.Dispose();
            _textureView0.Dispose();
            _texture1?.Dispose();
            _textureView1?.Dispose();
            _texture2?.Dispose();
            _textureView2?.Dispose();
            VertexSystem?.Dispose();
            SamplerState.Dispose();
            _colorInfo.Dispose();
            _formatInfo.Dispose();
        }
        finally
        {
            // Sits in finally so the base resources are released and the flag is set even if one
            // of the disposals above throws.
            base.Dispose();
            _isDisposed = true;
        }
    }

    protected override void CopySampleToGpu(IRef<IVideoFrame> videoFrame, DeviceContext deviceContext)
    {
        // The reference is disposed when the method ends, after the planes have been copied, so
        // this method takes ownership of the frame reference it is given.
        using var iv = videoFrame;
        var inputMediaType = videoFrame.Value.MediaType;

        var inputPixelFormat = inputMediaType.VideoFormat.PixelFormat;
        var configuredPixelFormat = InputMediaType.VideoFormat.PixelFormat;

        // The texture slots are filled per format group, so a frame in a different format than the
        // configured one throws. Both formats are attached to the exception as data.
        if (inputPixelFormat != configuredPixelFormat)
            throw new ArgumentException("videoFrame pixelformat is not equal to configured pixelformat")
                .AddData(inputPixelFormat, nameof(inputPixelFormat))
                .AddData(configuredPixelFormat, nameof(configuredPixelFormat));


        // Color space, range and size are read from each frame, so a change within a stream
        // updates the matrix before the planes are copied.
        UpdateColorMatrix(inputMediaType.VideoFormat.PixelFormat, inputMediaType.VideoFormat.ColorSpace,
            inputMediaType.VideoFormat.ColorRange, inputMediaType.Size);

        CopySampleToGpu(deviceContext, videoFrame.Value, inputMediaType.VideoFormat.PixelFormat);
    }

    /// <summary>
    /// Maps a pixel format to a pixel shader entry point name. NV12 and P010 share the UV-ordered
    /// function, while NV21 gets its own because its chroma order is VU. YUV420P at every bit depth
    /// and endianness shares the planar function with 444P, 422P and 410P. Formats not listed
    /// throw.
    /// </summary>
    private static string GetPixelShaderFunctionName(VideoPixelFormatEnum videoPixelFormatEnum)
    {
        switch (videoPixelFormatEnum)
        {
            case VideoPixelFormatEnum.YUV420P:
            case VideoPixelFormatEnum.YUV420P9BE:
            case VideoPixelFormatEnum.YUV420P9LE:
            case VideoPixelFormatEnum.YUV420P10BE:
            case VideoPixelFormatEnum.YUV420P10LE:
            case VideoPixelFormatEnum.YUV420P12BE:
            case VideoPixelFormatEnum.YUV420P12LE:
            case VideoPixelFormatEnum.YUV420P14BE:
            case VideoPixelFormatEnum.YUV420P14LE:
            case VideoPixelFormatEnum.YUV420P16BE:
            case VideoPixelFormatEnum.YUV420P16LE:
            case VideoPixelFormatEnum.YUV444P:
            case VideoPixelFormatEnum.YUV422P:
            case VideoPixelFormatEnum.YUV410P:
                return "PS_PLANARYUV_TO_RGB";

            case VideoPixelFormatEnum.NV12:
            case VideoPixelFormatEnum.P010:
                return "PS_NV_UV_TO_RGB";

            case VideoPixelFormatEnum.NV21:
                return "PS_NV_VU_TO_RGB";

            case VideoPixelFormatEnum.YUYV422:
                return "PS_YUYV422_TO_RGB";

            case VideoPixelFormatEnum.UYVY422:
                return "PS_UYVY422_TO_RGB";

            default:
                throw new ArgumentOutOfRangeException(nameof(videoPixelFormatEnum), "Pixel format not supported")
                    .AddData(videoPixelFormatEnum, nameof(videoPixelFormatEnum));
        }
    }

    /// <summary>
    /// Copies plane bufferNum of the image into texture slot textureNum, passing that plane's
    /// LineSizes entry along with its buffer.
    /// </summary>
    private void CopyImageToTexture(DeviceContext deviceContext,
        NativeImageBase image, int textureNum, int bufferNum)
    {
        var texture = GetTexture(textureNum);

        var bufferBase = image.Buffers[bufferNum];
        var patchSize = image.LineSizes[bufferNum];

        CopyImageBufferToTexture(deviceContext, bufferBase, patchSize, texture);
    }

    private void CopySampleToGpu(DeviceContext deviceContext, IVideoFrame videoFrame,
        VideoPixelFormatEnum videoPixelFormat)
    {
        // Plane counts here must agree with the groups in GetPixelShaderFunctionName. For example,
        // NV12 has Y in plane 0 and interleaved UV in plane 1, so it fills two textures, while
        // YUYV422 keeps everything in one packed plane and fills only slot 0.
        switch (videoPixelFormat)
        {
            case VideoPixelFormatEnum.YUV420P:
            case VideoPixelFormatEnum.YUV420P9BE:
            case VideoPixelFormatEnum.YUV420P9LE:
            case VideoPixelFormatEnum.YUV420P10BE:
            case VideoPixelFormatEnum.YUV420P10LE:
            case VideoPixelFormatEnum.YUV420P12BE:
            case VideoPixelFormatEnum.YUV420P12LE:
            case VideoPixelFormatEnum.YUV420P14BE:
            case VideoPixelFormatEnum.YUV420P14LE:
            case VideoPixelFormatEnum.YUV420P16BE:
            case VideoPixelFormatEnum.YUV420P16LE:
            case VideoPixelFormatEnum.YUV444P:
            case VideoPixelFormatEnum.YUV422P:
            case VideoPixelFormatEnum.YUV410P:
                CopyImageToTexture(deviceContext, videoFrame.Image, 0, 0);
                CopyImageToTexture(deviceContext, videoFrame.Image, 1, 1);
                CopyImageToTexture(deviceContext, videoFrame.Image, 2, 2);
                return;

            case VideoPixelFormatEnum.NV12:
            case VideoPixelFormatEnum.NV21:
            case VideoPixelFormatEnum.P010:
                CopyImageToTexture(deviceContext, videoFrame.Image, 0, 0);
                CopyImageToTexture(deviceContext, videoFrame.Image, 1, 1);
                return;

            case VideoPixelFormatEnum.YUYV422:
            case VideoPixelFormatEnum.UYVY422:
                CopyImageToTexture(deviceContext, videoFrame.Image, 0, 0);
                return;

            default:
                throw new ArgumentOutOfRangeException(nameof(videoPixelFormat), "Pixel format not supported");
        }
    }

    /// <summary>
    /// Only slots 0 to 2 exist; any other index throws ArgumentOutOfRangeException.
    /// </summary>
    private Texture2D GetTexture(int i)
    {
        return i switch
        {
            0 => _texture0,
            1 => _texture1,
            2 => _texture2,
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    private void UpdateColorMatrix(VideoPixelFormatEnum pixelFormat,
        ColorSpace colorSpace, ColorRange colorRange, Size size, float contrast = 1f, float black = 0f)
    {
        // Auto is resolved from the pixel format and frame size before the key is built, so the
        // cached input holds the concrete guessed color space.
        if (colorSpace == ColorSpace.Auto) colorSpace = pixelFormat.GuessColorSpace(size);
        var input = new YuvColorMatrix.Input(pixelFormat, colorSpace, colorRange, contrast, black);
        // Returns early when all inputs match the cached ones. Contrast and black stay at their
        // defaults of 1 and 0 in every call made here.
        if (_colorMatrixInput.Equals(input)) return;

        _colorMatrixInput = input;
        var yuvToRgb = YuvColorMatrix.CalculateYuvToRgbMatrix(input);
        // Assigning Value replaces the matrix held in the color constant buffer.
        _colorInfo.Value = new ColorInfo(yuvToRgb);
    }

    /// <summary>
    /// Constant buffer layout holding the sampling step in X and Y. Unused pads it to 16 bytes, two
    /// 8-byte Vector2 values, because Direct3D 11 constant buffer sizes must be multiples of 16.
    /// </summary>
    private struct FormatInfo : IEquatable<FormatInfo>
    {
        public Vector2 StepXy;
        public Vector2 Unused;

        /// <summary>
        /// Equality and hashing look only at StepXy, so a change to the padding never makes two
        /// values differ.
        /// </summary>
        public bool Equals(FormatInfo other)
        {
            return StepXy.Equals(other.StepXy);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            return obj is FormatInfo && Equals((FormatInfo)obj);
        }

        public override int GetHashCode()
        {
            return StepXy.GetHashCode();
        }
    }

    /// <summary>
    /// Constant buffer layout for one 4x4 YUV-to-RGB matrix, 64 bytes, which is already a multiple
    /// of 16 and needs no padding.
    /// </summary>
    private readonly struct ColorInfo : IEquatable<ColorInfo>
    {
        private readonly Matrix ColorMatrix;

        public ColorInfo(Matrix colorMatrix)
        {
            ColorMatrix = colorMatrix;
        }

        public bool Equals(ColorInfo other)
        {
            return ColorMatrix.Equals(other.ColorMatrix);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            return obj is ColorInfo info && Equals(info);
        }

        public override int GetHashCode()
        {
            return ColorMatrix.GetHashCode();
        }
    }
}
