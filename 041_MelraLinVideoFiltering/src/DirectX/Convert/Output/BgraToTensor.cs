/*
 * Converts a BGRA32 frame into a planar three-channel tensor on the GPU in one full-screen shader
 * pass. The requested pixel format decides two things independently. The CHW or CWH layout picks
 * the pixel shader entry and, through GetOutputSize, the texture shape. The U8, F16 or F32 suffix
 * picks the element format through PixelFormatToFormat. The constructor stores that format first,
 * then builds a public constant buffer of frame size and per-channel Subtract and Divide values,
 * the render target, a quad of the texture size and a point sampler. SetInput must supply the
 * source texture before drawing; Dispose releases the owned resources, then the base.
 */
using System.Text;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using SharpDX;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.Filtering.DirectX.Extensions;
using SharpDX.Mathematics.Interop;
using TelnoRen.Utilities.Ref;
using Size = MelraLin.Utils.Types.Size;
using MelraLin.Video.Core;
using Vector2 = SharpDX.Vector2;
using static MelraLin.Video.Core.ImagePixelFormatEnum;

namespace MelraLin.Video.Filtering.DirectX.Convert.Output;

public sealed class BgraToTensor : EffectSinglePassDxShader, IOutput
{
    private const string ResourceName = "DirectX.Convert.Output.BgraToTensor.hlsl";
    
    /// <summary>
    /// The tensor layouts the stage writes; like the other output stages it is built directly,
    /// never through the factory.
    /// </summary>
    public static readonly ConvertInfo ConvertInfo = new ConvertInfo(
    [
        CHWTensorU8, CWHTensorU8, CHWTensorF16, CWHTensorF16, CHWTensorF32, CWHTensorF32,
    ],
    [
        ColorSpace.Gbr,
    ],
    [
        ColorRange.Jpeg,
    ],
    (device, outputMediaType, shaderCompiler) =>
    {
        throw new System.NotSupportedException();
    });

    /// <summary>
    /// Constant buffer layout shared by both shaders: 8 + 8 + 16 + 16 = 48 bytes, a multiple of 16.
    /// Unused pads Size out to 16 bytes so that Subtract starts on a 16-byte boundary, since an
    /// HLSL float4 in a constant buffer cannot straddle one.
    /// </summary>
    public struct Params : IEquatable<Params>
    {
        public Vector2 Size;
        public Vector2 Unused;
        /// <summary>
        /// Subtract and Divide start at zero. The constructor below sets only Size, so they stay
        /// zero unless a caller changes them through Parameters.
        /// </summary>
        public Vector4 Subtract;
        public Vector4 Divide;

        public Params()
        {
            this.Size = default;
            this.Unused = default;
            this.Subtract = default;
            this.Divide = default;
        }
    
        #region Equality members
    
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append("Params");
            builder.Append(" { ");
            if (PrintMembers(builder))
                builder.Append(' ');
            builder.Append('}');
            return builder.ToString();
        }

        private bool PrintMembers(StringBuilder builder)
        {
            builder.Append($"{nameof(Size)} = ");
            builder.Append(Size.ToString());
            builder.Append($@", {nameof(Unused)} = ");
            builder.Append(Unused.ToString());
            builder.Append($@", {nameof(Subtract)} = ");
            builder.Append(Subtract.ToString());
            builder.Append($@", {nameof(Divide)} = ");
            builder.Append(Divide.ToString());
            return true;
        }

        public static bool operator !=(Params left, Params right) => !(left == right);
        public static bool operator ==(Params left, Params right) => left.Equals(right);

        /// <summary>
        /// Folds the four members' hashes in declaration order with one multiplier. These are the
        /// same members Equals compares.
        /// </summary>
        public override int GetHashCode() => ((EqualityComparer<Vector2>.Default.GetHashCode(this.Size) * -1521134295 + EqualityComparer<Vector2>.Default.GetHashCode(this.Unused)) * -1521134295 + EqualityComparer<Vector4>.Default.GetHashCode(this.Subtract)) * -1521134295 + EqualityComparer<Vector4>.Default.GetHashCode(this.Divide);

        public override bool Equals(object obj) => obj is Params other && this.Equals(other);

        public readonly bool Equals(Params other) => EqualityComparer<Vector2>.Default.Equals(Size, other.Size) && EqualityComparer<Vector2>.Default.Equals(Unused, other.Unused) && EqualityComparer<Vector4>.Default.Equals(Subtract, other.Subtract) && EqualityComparer<Vector4>.Default.Equals(Divide, other.Divide);

        #endregion
    }


    /// <summary>
    /// Only the element type matters here, so CHW and CWH of the same type share a format. For
    /// example, both F16 layouts map to R16_Float, one 16-bit float per tensor element.
    /// </summary>
    public static SharpDX.DXGI.Format PixelFormatToFormat(ImagePixelFormatEnum imageFormatPixelFormat)
    {
        return imageFormatPixelFormat switch 
        {
        CHWTensorU8  => SharpDX.DXGI.Format.R8_UNorm,
        CWHTensorU8  => SharpDX.DXGI.Format.R8_UNorm,
        CHWTensorF16 => SharpDX.DXGI.Format.R16_Float,
        CWHTensorF16 => SharpDX.DXGI.Format.R16_Float,
        CHWTensorF32 => SharpDX.DXGI.Format.R32_Float,
        CWHTensorF32 => SharpDX.DXGI.Format.R32_Float,
        _ => throw new ArgumentOutOfRangeException(nameof(_imageFormatPixelFormat), "Pixel format not supported").AddData(imageFormatPixelFormat, nameof(imageFormatPixelFormat)),
        };
    }
    
    /// <summary>
    /// Only the layout matters here; the element type is handled by the render target format. This
    /// runs inside the base constructor arguments, so an unsupported format throws before the base
    /// constructor runs.
    /// </summary>
    private static string ChoosePixelShader(ImagePixelFormatEnum imageFormatPixelFormat)
    {
        return imageFormatPixelFormat switch
        {
            CHWTensorU8 or CHWTensorF16 or CHWTensorF32 => "PS_CHW",
            CWHTensorU8 or CWHTensorF16 or CWHTensorF32 => "PS_CWH",
            _ => throw new ArgumentOutOfRangeException(nameof(imageFormatPixelFormat)),
        };
    }
    
    private readonly SamplerStateDescription _samplerStateDescription;

    private readonly EffectTexture _texture;

    private bool _isDisposed;
    private ShaderResourceView[] _pixelShaderResources;
    private readonly ImagePixelFormatEnum _imageFormatPixelFormat;

    public ShaderConstantBuffer<Params> Parameters { get;  }

    /// <summary>
    /// Renders the three channel planes into one single-channel texture of the tensor element
    /// type, sized by GetOutputSize from the output media size.
    /// </summary>
    public BgraToTensor(Ref<SharpDX.Direct3D11.Device> device, ImageMediaType outputMediaType, IShaderCompiler shaderCompiler,
        bool allowAlpha = false) : base(device, shaderCompiler,
        new ShaderSourceEmbeddedResource(ResourceName, ChoosePixelShader(outputMediaType.ImageFormat.PixelFormat)),
        new ShaderSourceEmbeddedResource(ResourceName, "VS"))
    {
        // This must be set before GetOutputSize is called below, because that method switches on
        // this field rather than on a parameter.
        _imageFormatPixelFormat = outputMediaType.ImageFormat.PixelFormat;
        device.Value.AssertSupportsFormat(allowAlpha ? Format.B8G8R8A8_UNorm : Format.B8G8R8X8_UNorm,
            FormatSupport.Texture2D, FormatSupport.ShaderSample);

        // Size holds the frame size, such as (640, 480), even though a CHW texture for that frame
        // is 640x1440.
        Parameters = new ShaderConstantBuffer<Params>(device.Value, new Params
        {
            Size = new Vector2(outputMediaType.Size.Width, outputMediaType.Size.Height),
        });
        PixelShaderConstantBuffers = [Parameters];
        VertexShaderConstantBuffers = [Parameters];

        var textureSize = GetOutputSize(outputMediaType.Size);
        var textureDescription = EffectConvert.CreateDescription(PixelFormatToFormat(_imageFormatPixelFormat),
            textureSize.Width, textureSize.Height, BindFlags.RenderTarget);
        _texture = new EffectTexture(device.Share(), textureDescription, false, null,
            new RenderTargetViewDescription
            {
                Format = textureDescription.Format,
                Dimension = RenderTargetViewDimension.Texture2D,
            },
            true);
        RenderTargets = [_texture.RenderTarget];
        Output = _texture;
        Passes = [this];

        // The quad is sized to the texture, not the frame, so it covers all three planes.
        VertexSystem = new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes, textureSize,
            outputMediaType.IsFlipped, false);
        // Point filtering gives each tensor element one exact source texel value, with no blending
        // between neighbouring pixels. Clamping keeps reads past an edge on the edge texel.
        _samplerStateDescription = new SamplerStateDescription
        {
            Filter = Filter.MinMagMipPoint,
            AddressU = TextureAddressMode.Clamp,
            AddressV = TextureAddressMode.Clamp,
            AddressW = TextureAddressMode.Clamp,
            ComparisonFunction = Comparison.Never,
            MinimumLod = 0f,
            MaximumLod = float.MaxValue,
        };
        SamplerState = new SamplerState(device.Value, _samplerStateDescription);
    }
    
    /// <summary>
    /// CHW stacks the three planes vertically and CWH places them side by side. A 640x480 frame
    /// gives 640x1440 for CHW and 1920x480 for CWH. The throwing arm is never reached after
    /// construction, since ChoosePixelShader accepts exactly these six formats and the field is
    /// readonly.
    /// </summary>
    public override Size GetOutputSize(Size srcSize)
    {
        return _imageFormatPixelFormat switch
        {
            CHWTensorU8 => new Size(srcSize.Width, srcSize.Height * 3),
            CHWTensorF16 => new Size(srcSize.Width, srcSize.Height * 3),
            CHWTensorF32 => new Size(srcSize.Width, srcSize.Height * 3),
            CWHTensorU8 => new Size(srcSize.Width * 3, srcSize.Height),
            CWHTensorF16 => new Size(srcSize.Width * 3, srcSize.Height), 
            CWHTensorF32 => new Size(srcSize.Width * 3, srcSize.Height),
            _ => throw new ArgumentOutOfRangeException(nameof(_imageFormatPixelFormat)),
        };
    }

    public IEffectPassDxShaderWithInputResources[] Passes { get; }
    public override ImageFormat InputFormat => new(BGRA32, ColorRange.Jpeg, ColorSpace.Gbr);
    /// <summary>
    /// Reports the stored tensor format with the Jpeg range and the Gbr space, the only range and
    /// space ConvertInfo lists.
    /// </summary>
    public override ImageFormat OutputFormat => new(this._imageFormatPixelFormat, ColorRange.Jpeg, ColorSpace.Gbr);
    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }
    public override ShaderResourceView[] PixelShaderResources => this._pixelShaderResources;
    public override RenderTargetView[] RenderTargets { get; } 
    public override SamplerState SamplerState { get; protected set; }
    public override IShaderBuffer[] VertexShaderConstantBuffers { get; }
    public override ShaderResourceView[] VertexShaderResources => null;
    public override IVertexSystem VertexSystem { get; }

    /// <summary>
    /// A repeated call returns early. The finally block still runs base.Dispose and sets the flag
    /// if releasing Parameters, the texture, the quad or the sampler throws.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;
        
        try
        {
            this.Parameters.Dispose();
            this._texture.Dispose();
            this.VertexSystem.Dispose();
            this.SamplerState?.Dispose();
        }
        finally
        {
            base.Dispose();

            this._isDisposed = true;
        }
    }

    public void SetInput(IEffectTexture srcTexture)
    {
        ArgumentNullException.ThrowIfNull(srcTexture, nameof(srcTexture));
        
        // Replaces the stored input with this texture's shader resource view. A null texture
        // throws before anything changes.
        _pixelShaderResources = [srcTexture.ShaderResource];
    }

    public void SetInput(params IEffectTexture[] srcTextures)
    {
        ArgumentNullException.ThrowIfNull(srcTextures, nameof(srcTextures));
        
        // Stores one view per texture, in the given order. A null array throws
        // ArgumentNullException.
        _pixelShaderResources = srcTextures.Select(v => v.ShaderResource).ToArray();
    }
}
