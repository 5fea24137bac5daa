/*
 * Converts a BGRA32 frame into a single-channel gray image on the GPU in one full-screen shader
 * pass. The constructor rejects formats that ConvertInfo cannot convert, then chooses an 8-bit or
 * 16-bit unsigned normalized render target for gray8 or gray12le. It builds a constant buffer of
 * luma weights shared by both shader stages, a frame-sized texture, a full-screen quad and a
 * linear sampler. SetInput supplies the BGRA texture the pixel shader samples and must be called
 * before the pass is drawn. Dispose releases the owned resources, then the base.
 */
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
using static MelraLin.Video.Core.ImagePixelFormatEnum;

namespace MelraLin.Video.Filtering.DirectX.Convert.Output;

public sealed class BgraToGray : EffectSinglePassDxShader, IOutput
{
    private const string ResourceName = "DirectX.Convert.Output.BgraToGray.hlsl";

    /// <summary>
    /// Accepts gray8 or gray12le, the Gbr or Ycgco colour space, and only the Jpeg range. The
    /// factory delegate only throws, so the constructor is called directly.
    /// </summary>
    public static readonly ConvertInfo ConvertInfo = new ConvertInfo(
    [
        ImagePixelFormatEnum.gray8,
        ImagePixelFormatEnum.gray12le,
    ],
    [
        ColorSpace.Gbr,
        ColorSpace.Ycgco
    ],
    [
        ColorRange.Jpeg,
    ],
    (device, outputMediaType, shaderCompiler) =>
    {
        throw new System.NotSupportedException();
    });

    private readonly EffectTexture _texture;

    private bool _isDisposed;
    private readonly ImagePixelFormatEnum _outputPixelFormat;
    private ShaderResourceView[] _pixelShaderResources;
    private readonly ShaderConstantBuffer<PassParameters> _passParameters;
        
    /// <summary>
    /// Uses the fixed PS and VS entry points with shader model 5.0 profiles. The null argument
    /// supplies no further shader source.
    /// </summary>
    public BgraToGray(Ref<SharpDX.Direct3D11.Device> device,
        ImageMediaType outputMediaType, IShaderCompiler shaderCompiler,
        bool allowAlpha = false) : base(device, shaderCompiler,
        new ShaderSourceEmbeddedResource(ResourceName, "PS"),
        new ShaderSourceEmbeddedResource(ResourceName, "VS"),
        null,
        "vs_5_0", "ps_5_0", "cs_5_0")
    {
        // This check sits in the body, so it runs after the base constructor. An unsupported
        // format throws ArgumentException naming outputMediaType.
        if (!ConvertInfo.CanConvert(outputMediaType.ImageFormat))
            throw new System.ArgumentException("Output video format is not supported", nameof(outputMediaType));

        var intRepFormat = allowAlpha ? Format.B8G8R8A8_UNorm : Format.B8G8R8X8_UNorm;

        device.Value.AssertSupportsFormat(intRepFormat,
            FormatSupport.Texture2D, FormatSupport.ShaderSample);

        // gray12le gets a 16-bit target because its 12-bit samples do not fit the 8 bits of
        // R8_UNorm. Both formats are unsigned normalized, so the stored values lie between 0 and
        // 1.
        var format = outputMediaType.ImageFormat.PixelFormat switch
        {
            ImagePixelFormatEnum.gray8 => Format.R8_UNorm,
            ImagePixelFormatEnum.gray12le => Format.R16_UNorm,
            var v => throw new System.ArgumentOutOfRangeException("imageFormatPixelFormat", "Pixel format not supported").AddData(v, "imageFormatPixelFormat"),
        };

        this._outputPixelFormat = outputMediaType.ImageFormat.PixelFormat;

        // _samplerStateDescription is set by a field initializer. Field initializers run before
        // any constructor body, so it is already filled in here.
        this.SamplerState = new SharpDX.Direct3D11.SamplerState(device.Value, this._samplerStateDescription);

        // Creating the struct with new runs its parameterless constructor, which fills in the
        // weights. default(PassParameters) would leave them all zero.
        this._passParameters = new ShaderConstantBuffer<PassParameters>(
            device.Value, new PassParameters());

        this.PixelShaderConstantBuffers = new IShaderBuffer[]
        {
            this._passParameters
        };

        this.VertexShaderConstantBuffers = new IShaderBuffer[]
        {
            this._passParameters
        };

        // There is one texel per frame pixel, so a 1280x720 frame gives a 1280x720 target, unlike
        // the tripled width of the packed bgr output.
        var textureDescription = EffectConvert.CreateDescription(
            format, outputMediaType.Size.Width, outputMediaType.Size.Height,
            BindFlags.RenderTarget);

        this.Passes = new IEffectPassDxShaderWithInputResources[]
        {
            this,
        };

        {
            this._texture = new EffectTexture(device.Share(),
                textureDescription,
                false,
                null,
                new RenderTargetViewDescription()
                {
                    Format = textureDescription.Format,
                    Dimension = RenderTargetViewDimension.Texture2D,
                },
                true);

            this.RenderTargets = [ this._texture.RenderTarget ];

            this.Output = this._texture;
        }
        
        this.RenderTargets = [ this._texture.RenderTarget ];
        // The quad uses the frame size, matching the target, and passes IsFlipped through.
        this.VertexSystem = new VertexSystemFullScreenPosUv(
            Device.Value, VertexShaderBytes,
            outputMediaType.Size,
            outputMediaType.IsFlipped,
            false);

        this.SamplerState = new SharpDX.Direct3D11.SamplerState(device.Value, this._samplerStateDescription);
    }

    public IEffectPassDxShaderWithInputResources[] Passes { get; }
    public override ImageFormat InputFormat => new(BGRA32, ColorRange.Jpeg, ColorSpace.Gbr);
    /// <summary>
    /// Reports the requested pixel format with the Jpeg range and the Gbr space, whichever accepted
    /// colour space was asked for.
    /// </summary>
    public override ImageFormat OutputFormat => new(_outputPixelFormat, ColorRange.Jpeg, ColorSpace.Gbr);
    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }
    public override ShaderResourceView[] PixelShaderResources => this._pixelShaderResources;
    public override RenderTargetView[] RenderTargets { get; }

    public override SamplerState SamplerState { get; protected set; }
    public override IShaderBuffer[] VertexShaderConstantBuffers { get; }
    public override ShaderResourceView[] VertexShaderResources => null;
    public override IVertexSystem VertexSystem { get; }

    /// <summary>
    /// A repeated call returns early. The finally block runs base.Dispose and marks the stage
    /// disposed even when an owned resource throws while being released.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;
        
        try
        {
            _passParameters.Dispose();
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
    /// Replaces the stored input with this texture's view. A null texture throws before anything
    /// changes.
    /// </summary>
    public void SetInput(IEffectTexture srcTexture)
    {
        ArgumentNullException.ThrowIfNull(srcTexture, nameof(srcTexture));
        
        _pixelShaderResources = [srcTexture.ShaderResource];
    }

    public void SetInput(params IEffectTexture[] srcTextures)
    {
        ArgumentNullException.ThrowIfNull(srcTextures, nameof(srcTextures));
        
        _pixelShaderResources = srcTextures.Select(v => v.ShaderResource).ToArray();
    }

    /// <summary>
    /// Linear minification and magnification blend neighbouring texels when sampling between them.
    /// Clamped addressing makes coordinates past an edge take the edge value.
    /// </summary>
    private readonly SamplerStateDescription _samplerStateDescription = new SamplerStateDescription
    {
        Filter = Filter.MinMagLinearMipPoint,
        AddressU = TextureAddressMode.Clamp,
        AddressV = TextureAddressMode.Clamp,
        AddressW = TextureAddressMode.Clamp,
        BorderColor = Color.Red,
        ComparisonFunction = Comparison.Never,
        MinimumLod = 0f,
        MaximumLod = float.MaxValue,
    };

    /// <summary>
    /// The constant buffer layout is a single Vector4 of 16 bytes, the size unit Direct3D 11
    /// constant buffers use.
    /// </summary>
    public struct PassParameters : IEquatable<PassParameters>
    {
        public Vector4 RgbToYuvCoeffs;

        public PassParameters()
        {
            // The weights sum to 1.0 (0.299 + 0.587 + 0.114). So a pixel with equal channels, such
            // as white at 1.0 each, weighs to that same value, 1.0.
            this.RgbToYuvCoeffs = new Vector4(0.299f, 0.587f, 0.114f, 0f); // BT.601 (alpha isn't used anyway).
        }
        #region Equality members
        public bool Equals(PassParameters other)
        {
            return RgbToYuvCoeffs.Equals(other.RgbToYuvCoeffs);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;

            return obj is PassParameters other && Equals(other);
        }

        /// <summary>
        /// The single field's hash is scaled by 397. Equal values compare equal in Equals and
        /// therefore hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return RgbToYuvCoeffs.GetHashCode() * 397;
        }
        #endregion
    }
}
