/*
 * Converts a BGRA32 frame on the GPU into packed 8-bit bgr or rgb bytes in one full-screen shader
 * pass. The constructor picks the rgb or bgr pixel shader entry from the requested pixel format
 * and checks that the device can sample the BGRA input. It then builds a constant buffer holding
 * the frame size, a single-channel render target three bytes per pixel wide, a full-screen quad of
 * that width and a point sampler. SetInput supplies the only pixel shader resource, so it must be
 * called before the pass is drawn. Dispose releases the owned resources, then the base.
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

public sealed class BgraToBgrU8Packed : EffectSinglePassDxShader, IOutput
{
    private const string ResourceName = "DirectX.Convert.Output.BgraToBgrU8Packed.hlsl";

    /// <summary>
    /// Accepts bgr or rgb, the Gbr or Ycgco colour space, and either the Jpeg range or the enum's
    /// default range. The factory delegate only throws NotSupportedException, so this stage is
    /// built by calling its constructor directly.
    /// </summary>
    public static readonly ConvertInfo ConvertInfo = new ConvertInfo(
    [
        ImagePixelFormatEnum.bgr,
        ImagePixelFormatEnum.rgb,
    ],
    [
        ColorSpace.Gbr,
        ColorSpace.Ycgco
    ],
    [
        ColorRange.Jpeg,
        default(ColorRange),
    ],
    (device, outputMediaType, shaderCompiler) =>
    {
        throw new System.NotSupportedException();
    });

    /// <summary>
    /// Contents of the constant buffer bound to both shader stages. InputSize holds the frame width
    /// and height in pixels, not the tripled texture width.
    /// </summary>
    private struct SourceInfo : System.IEquatable<SourceInfo>
    {
        public Vector2 InputSize;
        /// <summary>
        /// Never assigned, so it stays zero. Together with InputSize it makes the struct 16 bytes,
        /// the multiple that Direct3D 11 requires for constant buffer sizes.
        /// </summary>
        public Vector2 Padding;

        #region Equality members

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append("SourceInfo");
            builder.Append(" { ");
            if (PrintMembers(builder))
                builder.Append(' ');
            builder.Append('}');
            return builder.ToString();
        }

        private bool PrintMembers(StringBuilder builder)
        {
            builder.Append($"{nameof(InputSize)} = ");
            builder.Append(InputSize.ToString());
            builder.Append($@", {nameof(Padding)} = ");
            builder.Append(Padding.ToString());
            return true;
        }

        public static bool operator !=(SourceInfo left, SourceInfo right) => !(left == right);
        public static bool operator ==(SourceInfo left, SourceInfo right) => left.Equals(right);

        /// <summary>
        /// Folds the two members' hashes with a fixed multiplier. It uses the same two members that
        /// Equals compares, so equal values hash alike.
        /// </summary>
        public override int GetHashCode() =>
            EqualityComparer<Vector2>.Default.GetHashCode(this.InputSize) * -1521134295 +
            EqualityComparer<Vector2>.Default.GetHashCode(this.Padding);

        public override bool Equals(object obj) => obj is SourceInfo other && this.Equals(other);


        public readonly bool Equals(SourceInfo other) =>
            EqualityComparer<Vector2>.Default.Equals(InputSize, other.InputSize) &&
            EqualityComparer<Vector2>.Default.Equals(Padding, other.Padding);

        #endregion
    }

    private readonly ShaderConstantBuffer<SourceInfo> _sourceInfo;
    private readonly EffectTexture _texture;

    /// <summary>
    /// Renders into one 8-bit channel texture three times as wide as the frame, one byte per colour
    /// component, so a staging copy of it reads back as packed bgr or rgb rows.
    /// </summary>
    public BgraToBgrU8Packed(Ref<SharpDX.Direct3D11.Device> device, ImageMediaType outputMediaType, IShaderCompiler shaderCompiler,
        bool allowAlpha = false) : base(device, shaderCompiler,
        new ShaderSourceEmbeddedResource(ResourceName, SelectPixelShaderFunctionName(outputMediaType.ImageFormat.PixelFormat)),
        new ShaderSourceEmbeddedResource(ResourceName, "VS"))
    {
        // The shader reads only colour, so the X8 format is checked unless alpha is allowed.
        device.Value.AssertSupportsFormat(allowAlpha ? Format.B8G8R8A8_UNorm : Format.B8G8R8X8_UNorm,
            FormatSupport.Texture2D, FormatSupport.ShaderSample);

        // Example: a 1920x1080 output puts InputSize (1920, 1080) in the constant buffer, while
        // the render target below is a 5760x1080 R8_UNorm texture with 5760 bytes per row.
        var size = outputMediaType.Size;
        _sourceInfo = new ShaderConstantBuffer<SourceInfo>(device.Value,
            new SourceInfo { InputSize = new Vector2(size.Width, size.Height) });
        PixelShaderConstantBuffers = [_sourceInfo];
        VertexShaderConstantBuffers = [_sourceInfo];

        var textureDescription = EffectConvert.CreateDescription(Format.R8_UNorm, size.Width * 3, size.Height,
            BindFlags.RenderTarget);
        _texture = new EffectTexture(device.Share(), textureDescription, false, null,
            new RenderTargetViewDescription
            {
                Format = textureDescription.Format,
                Dimension = RenderTargetViewDimension.Texture2D,
            },
            true);
        RenderTargets = [_texture.RenderTarget];
        // The output is this stage's own render target, so readers of Output get the bytes written
        // by this single pass.
        Output = _texture;
        Passes = [this];

        // The quad is sized to the tripled width so that it covers every byte column of the
        // target. IsFlipped is passed through to the vertex system.
        VertexSystem = new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes,
            new Size(size.Width * 3, size.Height), outputMediaType.IsFlipped, false);
        // Point filtering returns exact source texel values with no blending between neighbouring
        // pixels. Clamped addressing makes coordinates past an edge read the edge texel.
        SamplerState = new SamplerState(device.Value, new SamplerStateDescription
        {
            Filter = Filter.MinMagMipPoint,
            AddressU = TextureAddressMode.Clamp,
            AddressV = TextureAddressMode.Clamp,
            AddressW = TextureAddressMode.Clamp,
            ComparisonFunction = Comparison.Never,
            MinimumLod = 0f,
            MaximumLod = float.MaxValue,
        });
    }

    private bool _isDisposed;
    private ShaderResourceView[] _pixelShaderResources;

    public IEffectPassDxShaderWithInputResources[] Passes { get; }
    public override ImageFormat InputFormat => new(BGRA32, ColorRange.Jpeg, ColorSpace.Gbr);
    public override ImageFormat OutputFormat => new(bgr, ColorRange.Jpeg, ColorSpace.Gbr);
    public override SamplerState SamplerState { get; protected set; }
    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }
    public override ShaderResourceView[] PixelShaderResources => this._pixelShaderResources;
    public override RenderTargetView[] RenderTargets { get; }
    public override IShaderBuffer[] VertexShaderConstantBuffers { get; }
    public override ShaderResourceView[] VertexShaderResources => null;
    public override IVertexSystem VertexSystem { get; }

    /// <summary>
    /// A repeated call returns early. The finally block runs base.Dispose and sets the flag even if
    /// releasing one of the owned resources throws.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;
        
        try
        {
            _sourceInfo.Dispose();
            _texture.Dispose();
            VertexSystem.Dispose();
            this.SamplerState?.Dispose();
        }
        finally
        {
            base.Dispose();

            _isDisposed = true;
        }
    }

    /// <summary>
    /// Replaces any previously stored input with this texture's shader resource view. A null
    /// texture throws ArgumentNullException before the stored array changes.
    /// </summary>
    public void SetInput(IEffectTexture srcTexture)
    {
        ArgumentNullException.ThrowIfNull(srcTexture, nameof(srcTexture));
        
        _pixelShaderResources = [srcTexture.ShaderResource];
    }

    /// <summary>
    /// Stores one view per texture, in the given order. An empty array stores an empty list, and a
    /// null array throws.
    /// </summary>
    public void SetInput(params IEffectTexture[] srcTextures)
    {
        ArgumentNullException.ThrowIfNull(srcTextures, nameof(srcTextures));
        
        _pixelShaderResources = srcTextures.Select(v => v.ShaderResource).ToArray();
    }
   
    /// <summary>
    /// This is evaluated while the base constructor arguments are built. Any format other than rgb
    /// or bgr therefore throws ArgumentException before the base constructor runs or any resource
    /// here is created.
    /// </summary>
    private static string SelectPixelShaderFunctionName(ImagePixelFormatEnum imageFormatPixelFormat)
    {
        return imageFormatPixelFormat switch
        {
            rgb => "PS_RGB",
            bgr => "PS_BGR",
            _ => throw new System.ArgumentException(nameof(imageFormatPixelFormat)),
        };
    }
}
