/*
 * Converts YUV video frames, held in one to three Direct3D 11 textures, into an RGBA render target
 * with a single pixel-shader pass. The constructor chooses the shader entry point from the input
 * pixel format and describes the input textures the caller must supply. It also builds a clamped
 * linear sampler, a full-screen vertex system given both the luma and chroma sizes, and two
 * pixel-shader constant buffers: a YUV-to-RGB matrix and the luma texel step. Before drawing,
 * SetInputOutput or SetInputOutputMultiTexture must be called; until then PixelShaderResources,
 * RenderTargets and OutputFormat hold their unassigned defaults. Dispose releases the objects
 * created here and then those of the base.
 */
using System;
using System.Collections.Generic;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Windows;
using MelraLin.Video.FFmpeg.Extensions;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using TelnoRen.Utilities.Ref;
using Vector2 = SharpDX.Vector2;
using Matrix = SharpDX.Matrix;

namespace MelraLin.Video.Filtering.DirectX.Convert
{
    /// <summary>
    /// Converts YUV Format to RGBA
    /// </summary>
    public sealed partial class ConvertYuv : EffectSinglePassDxShader, IConvert
    {
        /// <summary>
        /// Fixed at construction; its pixel format, size, flip flag, color space and range decide
        /// the shader, the texture layout, the vertex setup and the color matrix.
        /// </summary>
        private readonly ImageMediaType _inputMediaType;
        private readonly ShaderConstantBuffer<ColorInfo> _colorInfo;
        private readonly ShaderConstantBuffer<FormatInfo> _formatInfo;
        /// <summary>
        /// Assigned only by the two SetInputOutput methods.
        /// </summary>
        private ShaderResourceView[] _pixelShaderResources;
        private RenderTargetView[] _renderTargets;
        private readonly VertexSystemFullScreenPos3Tex _vertexSystem;

        /// <summary>
        /// Last inputs used to build the color matrix, kept so UpdateColorMatrix recomputes and
        /// uploads only when an input differs.
        /// </summary>
        private YuvColorMatrix.Input _colorMatrixInput;
        private bool _isDisposed;
        /// <summary>
        /// Set from the destination texture in SetInputOutput or SetInputOutputMultiTexture.
        /// </summary>
        private ImageFormat _outputFormat;

        private const string ResourceName = "DirectX.Convert.ConvertYuv.hlsl";
        /// <summary>
        /// Also copied into ConvertInfo below, so this list is what the converter advertises.
        /// </summary>
        public static readonly IReadOnlyList<ColorSpace> SupportedColorSpaces = new[] {ColorSpace.Bt709, ColorSpace.Bt2020};
        
        /// <summary>
        /// The formats GetPixelShaderFunctionName has an entry point for.
        /// </summary>
        private static readonly ImagePixelFormatEnum[] SupportedPixelFormats =
        [
            ImagePixelFormatEnum.YUV411P, ImagePixelFormatEnum.YUV420P, ImagePixelFormatEnum.YUV422P,
            ImagePixelFormatEnum.YUV444P, ImagePixelFormatEnum.YUV410P,
            ImagePixelFormatEnum.YUV420P9BE, ImagePixelFormatEnum.YUV420P9LE, ImagePixelFormatEnum.YUV420P10BE,
            ImagePixelFormatEnum.YUV420P10LE, ImagePixelFormatEnum.YUV420P12BE, ImagePixelFormatEnum.YUV420P12LE,
            ImagePixelFormatEnum.YUV420P14BE, ImagePixelFormatEnum.YUV420P14LE, ImagePixelFormatEnum.YUV420P16BE,
            ImagePixelFormatEnum.NV12, ImagePixelFormatEnum.NV20, ImagePixelFormatEnum.P010Le, ImagePixelFormatEnum.NV21,
            ImagePixelFormatEnum.YUYV422, ImagePixelFormatEnum.UYVY422,
        ];

        /// <summary>
        /// One input texture per plane: planar formats have Y, U and V, semi-planar formats Y and
        /// interleaved chroma, packed 4:2:2 formats one texture holding two pixels per texel.
        /// </summary>
        public ConvertYuv(Ref<SharpDX.Direct3D11.Device> device, ImageMediaType inputMediaType, IShaderCompiler shaderCompiler)
            : base(device, shaderCompiler,
                new ShaderSourceEmbeddedResource(ResourceName, GetPixelShaderFunctionName(inputMediaType.ImageFormat.PixelFormat)),
                new ShaderSourceEmbeddedResource(ResourceName, "VS"))
        {
            _inputMediaType = inputMediaType;
            var pixelFormat = inputMediaType.ImageFormat.PixelFormat;
            var size = inputMediaType.Size;
            var chroma = pixelFormat.GetPixFmtInfo();
            // Negating, shifting and negating again rounds up instead of down, because >> on a
            // negative int rounds toward negative infinity. For example, width 1921 with shift 1
            // gives -1921 >> 1 = -961, so 961, and the last odd column keeps a chroma sample.
            var chromaSize = new Size(
                -((-size.Width) >> chroma.ShiftHorizontal),
                -((-size.Height) >> chroma.ShiftVertical));
            // More than 8 bits per sample are stored in 16-bit words.
            var wide = pixelFormat is not (ImagePixelFormatEnum.YUV411P or ImagePixelFormatEnum.YUV420P
                or ImagePixelFormatEnum.YUV422P or ImagePixelFormatEnum.YUV444P or ImagePixelFormatEnum.YUV410P
                or ImagePixelFormatEnum.NV12 or ImagePixelFormatEnum.NV21);
            // UNorm formats make the shader read samples as values from 0 to 1.
            var planeFormat = wide ? Format.R16_UNorm : Format.R8_UNorm;

            switch (pixelFormat)
            {
                // Each RGBA8 texel carries four bytes, which is two pixels, so the width is halved
                // and rounded up: 1921 pixels give 961 texels.
                case ImagePixelFormatEnum.YUYV422:
                case ImagePixelFormatEnum.UYVY422:
                    InputTextureConfig = [CreateDescription(Format.R8G8B8A8_UNorm, (size.Width + 1) / 2, size.Height)];
                    break;
                case ImagePixelFormatEnum.NV12:
                case ImagePixelFormatEnum.NV21:
                case ImagePixelFormatEnum.NV20:
                case ImagePixelFormatEnum.P010Le:
                    // Semi-planar layout: a full-size luma texture plus one two-channel texture
                    // holding both chroma components at chroma size.
                    InputTextureConfig =
                    [
                        CreateDescription(planeFormat, size),
                        CreateDescription(wide ? Format.R16G16_UNorm : Format.R8G8_UNorm, chromaSize),
                    ];
                    break;
                default:
                    // Planar layout: luma at full size, then two single-channel chroma textures at
                    // chroma size.
                    InputTextureConfig =
                    [
                        CreateDescription(planeFormat, size),
                        CreateDescription(planeFormat, chromaSize),
                        CreateDescription(planeFormat, chromaSize),
                    ];
                    break;
            }

            // Linear filtering interpolates the smaller chroma planes up to output size, and
            // clamping stops samples at the edges from wrapping to the opposite side.
            SamplerState = new SamplerState(device.Value, new SamplerStateDescription
            {
                Filter = Filter.MinMagMipLinear,
                AddressU = TextureAddressMode.Clamp,
                AddressV = TextureAddressMode.Clamp,
                AddressW = TextureAddressMode.Clamp,
                ComparisonFunction = Comparison.Never,
                MinimumLod = 0,
                MaximumLod = float.MaxValue,
            });

            // Built from the vertex shader bytecode the base compiled from the "VS" entry point,
            // with both plane sizes and the input's flip flag.
            _vertexSystem = new VertexSystemFullScreenPos3Tex(device.Value, VertexShaderBytes, size, chromaSize,
                inputMediaType.IsFlipped);
            _colorInfo = new ShaderConstantBuffer<ColorInfo>(device.Value);
            // StepXy is one luma texel in normalized texture coordinates; a 1920x1080 frame gives
            // about 0.00052 by 0.00093.
            _formatInfo = new ShaderConstantBuffer<FormatInfo>(device.Value,
                new FormatInfo {StepXy = new Vector2(1f / size.Width, 1f / size.Height)});
            PixelShaderConstantBuffers = new IShaderBuffer[] {_colorInfo, _formatInfo};

            // Computes the first matrix from the input's color space and range, with the default
            // contrast of 1 and black of 0.
            UpdateColorMatrix(pixelFormat, inputMediaType.ImageFormat.ColorSpace, inputMediaType.ImageFormat.ColorRange, size);
        }

        /// <summary>
        /// The conversion keeps the frame dimensions unchanged.
        /// </summary>
        public Size GetOutputSize(Size inputSize)
        {
            return inputSize;
        }

        public override ImageFormat InputFormat => _inputMediaType.ImageFormat;
        public override ImageFormat OutputFormat => _outputFormat;
        public override IShaderBuffer[] PixelShaderConstantBuffers { get; }
        public override SamplerState SamplerState { get; protected set; }
        public override IShaderBuffer[] VertexShaderConstantBuffers => null;
        public override ShaderResourceView[] PixelShaderResources => _pixelShaderResources;
        public override RenderTargetView[] RenderTargets => _renderTargets;
        public override ShaderResourceView[] VertexShaderResources => null;
        public override IVertexSystem VertexSystem => _vertexSystem;
        public Texture2DDescription[] InputTextureConfig { get; }
        public ValueTuple<ShaderResourceViewDescription, int>[] InputResourceViewConfig { get; }
        public InputResourceDescriptor[] InputResourceConfig => null;
        public InputResourceViewConfig[] InputResourceViewConfigs => null;

        /// <summary>
        /// Binds only the source's single shader resource view.
        /// </summary>
        public void SetInputOutput(IEffectTexture srcTexture, IEffectTexture dstTexture)
        {
            ArgumentNullException.ThrowIfNull(srcTexture);
            ArgumentNullException.ThrowIfNull(dstTexture);

            // A half-float destination is reported as RGBA64LE, any other format as RGBA; the
            // range is MaybeFull and the color space Unknown.
            ImagePixelFormatEnum format = dstTexture.Texture.Description.Format == Format.R16G16B16A16_Float
                ? ImagePixelFormatEnum.RGBA64LE
                : ImagePixelFormatEnum.RGBA;

            _outputFormat = new ImageFormat(format, ColorRange.MaybeFull, ColorSpace.Unknown);

            _pixelShaderResources = new[] {srcTexture.ShaderResource};
            _renderTargets = new[] {dstTexture.RenderTarget};
            Output = dstTexture;
        }

        /// <summary>
        /// Alternative input method for multi-texture formats (Planar YUV, NV12).
        /// Allows passing separate ShaderResourceViews for each plane instead of a single IEffectTexture.
        /// </summary>
        public void SetInputOutputMultiTexture(
            ShaderResourceView[] inputTextureViews,
            IEffectTexture dstTexture)
        {
            // The array is stored by reference, not copied, so later changes to its elements
            // change what the shader reads; views are bound in the order given.
            ArgumentNullException.ThrowIfNull(inputTextureViews);
            ArgumentNullException.ThrowIfNull(dstTexture);

            ImagePixelFormatEnum format = dstTexture.Texture.Description.Format == Format.R16G16B16A16_Float
                ? ImagePixelFormatEnum.RGBA64LE
                : ImagePixelFormatEnum.RGBA;

            _outputFormat = new ImageFormat(format, ColorRange.MaybeFull, ColorSpace.Unknown);

            _pixelShaderResources = inputTextureViews;
            _renderTargets = new[] {dstTexture.RenderTarget};
            Output = dstTexture;
        }

        public override void Dispose()
        {
            // A second call returns at once, so resources are never released twice.
            if (_isDisposed)
            {
                return;
            }

            // The finally block still disposes the base and sets the flag if one of these releases
            // throws.
            try
            {
                _vertexSystem?.Dispose();
                SamplerState?.Dispose();
                _colorInfo.Dispose();
                _formatInfo.Dispose();
            }
            finally
            {
                base.Dispose();
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Registration entry: the accepted pixel formats, color spaces, the Limited and Full
        /// ranges, and a factory that builds a converter for a given device and media type.
        /// </summary>
        public static readonly ConvertInfo ConvertInfo = new ConvertInfo(
            SupportedPixelFormats,
            [..SupportedColorSpaces],
            [ColorRange.Limited, ColorRange.Full],
            (device, mediaType, shaderCompiler) => new ConvertYuv(device, mediaType, shaderCompiler));

        /// <summary>
        /// Holds the 4x4 matrix uploaded to the color constant buffer; equality and hash use only
        /// that matrix.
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
                return obj is ColorInfo other && Equals(other);
            }

            public override int GetHashCode()
            {
                return ColorMatrix.GetHashCode();
            }
        }

        /// <summary>
        /// Unused pads the struct to 16 bytes, the size unit Direct3D 11 requires for constant
        /// buffers; equality and hash ignore it.
        /// </summary>
        private struct FormatInfo : IEquatable<FormatInfo>
        {
            public Vector2 StepXy;
            public Vector2 Unused;

            public bool Equals(FormatInfo other)
            {
                return StepXy.Equals(other.StepXy);
            }

            public override bool Equals(object obj)
            {
                return obj is FormatInfo other && Equals(other);
            }

            public override int GetHashCode()
            {
                return StepXy.GetHashCode();
            }
        }


        /// <summary>
        /// Called inside the constructor's base-call arguments, so an unsupported format throws
        /// before the base constructor runs and before any device object is created here. Each
        /// format in SupportedPixelFormats has a case.
        /// </summary>
        private static string GetPixelShaderFunctionName(ImagePixelFormatEnum imagePixelFormatEnum)
        {
            switch (imagePixelFormatEnum)
            {
                case ImagePixelFormatEnum.YUV411P:
                case ImagePixelFormatEnum.YUV420P:
                case ImagePixelFormatEnum.YUV422P:
                case ImagePixelFormatEnum.YUV444P:
                case ImagePixelFormatEnum.YUV410P:
                case ImagePixelFormatEnum.YUV420P9BE:
                case ImagePixelFormatEnum.YUV420P9LE:
                case ImagePixelFormatEnum.YUV420P10BE:
                case ImagePixelFormatEnum.YUV420P10LE:
                case ImagePixelFormatEnum.YUV420P12BE:
                case ImagePixelFormatEnum.YUV420P12LE:
                case ImagePixelFormatEnum.YUV420P14BE:
                case ImagePixelFormatEnum.YUV420P14LE:
                case ImagePixelFormatEnum.YUV420P16BE:
                    return "PS_PLANARYUV_TO_RGB";

                case ImagePixelFormatEnum.NV12:
                case ImagePixelFormatEnum.NV20:
                case ImagePixelFormatEnum.P010Le:
                    return "PS_NV_UV_TO_RGB";

                case ImagePixelFormatEnum.NV21:
                    return "PS_NV_VU_TO_RGB";

                case ImagePixelFormatEnum.YUYV422:
                    return "PS_YUYV422_TO_RGB";

                case ImagePixelFormatEnum.UYVY422:
                    return "PS_UYVY422_TO_RGB";

                default:
                    throw new ArgumentOutOfRangeException(nameof(imagePixelFormatEnum), "Pixel format not supported")
                        .AddData(imagePixelFormatEnum, nameof(imagePixelFormatEnum));
            }
        }

        private void UpdateColorMatrix(ImagePixelFormatEnum pixelFormat,ColorSpace colorSpace, ColorRange colorRange, Size size,
            float contrast = 1.0f, float black = 0f)
        {
            // Colorspace and range are passed by ref, so GuessDetails may replace them using the
            // format and frame size before the matrix inputs are built.
            pixelFormat.GuessDetails(size, ref colorSpace, ref colorRange);
            var colorMatrixInput = new YuvColorMatrix.Input(pixelFormat, colorSpace, colorRange, contrast, black);
            // Unchanged inputs mean the uploaded matrix is still current, so nothing is
            // recomputed.
            if (_colorMatrixInput.Equals(colorMatrixInput))
            {
                return;
            }

            _colorMatrixInput = colorMatrixInput;

            var colorMatrix = YuvColorMatrix.CalculateYuvToRgbMatrix(colorMatrixInput);
            // Assigning Value replaces the contents of the color constant buffer the pixel shader
            // reads.
            _colorInfo.Value = new ColorInfo(colorMatrix);
        }

        /// <summary>
        /// Convenience overload that unpacks a Size into width and height.
        /// </summary>
        private static Texture2DDescription CreateDescription(Format format,Size size, BindFlags bindFlags = BindFlags.ShaderResource)
        {
            return CreateDescription(format,size.Width, size.Height, bindFlags);
        }

        private static Texture2DDescription CreateDescription(Format format, int width, int height, BindFlags bindFlags = BindFlags.ShaderResource )
        {
            // One mip level, one sample and no CPU access; default usage keeps the texture
            // GPU-only, and by default it is bound as a shader resource.
            return new Texture2DDescription
            {
                BindFlags = bindFlags,
                Format = format,
                Width = width,
                Height = height,
                MipLevels = 1,
                SampleDescription = new SampleDescription(1, 0),
                Usage = ResourceUsage.Default,
                OptionFlags = ResourceOptionFlags.None,
                CpuAccessFlags = CpuAccessFlags.None,
                ArraySize = 1
            };
        }
    }
}
