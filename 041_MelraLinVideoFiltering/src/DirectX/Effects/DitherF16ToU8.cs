/*
 * Sets up a single-pass Direct3D 11 effect that reads an RGBA half-float texture and draws into a
 * BGRA 8-bit unorm target. One constant buffer holding the output size and the dither strength is
 * shared by the vertex and pixel stages. The constructor passes the embedded shader's "VS" and
 * "PS" entry points and the shader model 5.0 profiles to the base class, then creates the buffer
 * and a point-sampling sampler. SetInputOutput has to run before a pass: it checks both texture
 * formats, sizes the full-screen vertex system, binds the source and target, and copies
 * DitherStrength into the buffer.
 */
namespace MelraLin.Video.Filtering.DirectX.Effects;

using SharpDX;
using Device = SharpDX.Direct3D11.Device;
using Resource = SharpDX.Direct3D11.Resource;
using ShaderResourceView = SharpDX.Direct3D11.ShaderResourceView;
using RenderTargetView = SharpDX.Direct3D11.RenderTargetView;
using SamplerState = SharpDX.Direct3D11.SamplerState;
using SamplerStateDescription = SharpDX.Direct3D11.SamplerStateDescription;
using Buffer = SharpDX.Direct3D11.Buffer;
using BufferDescription = SharpDX.Direct3D11.BufferDescription;
using TelnoRen.Utilities.Ref;
using System;
using System.Threading;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using Vector2 = SharpDX.Vector2;


internal sealed class DitherF16ToU8 : EffectSinglePassDxShader, IEffectSimple
{
    /// <summary>
    /// One embedded HLSL resource supplies both the vertex and the pixel entry points.
    /// </summary>
    private const string ShaderResourceName = "DirectX.Effects.DitherF16ToU8.hlsl";

    /// <summary>
    /// This single buffer is listed for both stages, so one write to Value reaches the vertex and
    /// the pixel shader.
    /// </summary>
    private readonly ShaderConstantBuffer<Parameters> _parameters;
    private bool _isDisposed = false;

    private readonly ImageFormat _inputFormat;
    private readonly ImageFormat _outputFormat;

    /// <summary>
    /// Read only inside SetInputOutput, so a new value takes effect at the next SetInputOutput
    /// call, not on the binding already made.
    /// </summary>
    public float DitherStrength { get; set; } = 0.75f;

    public DitherF16ToU8(
               Ref<Device> device,
        IShaderCompiler shaderCompiler
        ) : base(device,
                 shaderCompiler,
                 new PixelShaderSourceEmbeddedResource(ShaderResourceName, "PS"),
                 new VertexShaderSourceEmbeddedResource(ShaderResourceName, "VS"),
                 null,
                 "vs_5_0", "ps_5_0", "cs_5_0")
    {
        // Holds default parameters until SetInputOutput writes the real size and strength.
        _parameters = new ShaderConstantBuffer<Parameters>(device.Value, default);

        PixelShaderConstantBuffers = [_parameters];
        VertexShaderConstantBuffers = [_parameters];

        // The description field is already set here because field initializers run before the
        // constructor body.
        SamplerState = new SamplerState(device.Value, _samplerStateDescription);
        
        _inputFormat = new ImageFormat(ImagePixelFormatEnum.RGBA_F16, MotionCatalyst.DomainModel.Video.ColorRange.Full, MotionCatalyst.DomainModel.Video.ColorSpace.Bt709);
        _outputFormat = new ImageFormat(ImagePixelFormatEnum.PREMUL_RGBA_F16, MotionCatalyst.DomainModel.Video.ColorRange.Full, MotionCatalyst.DomainModel.Video.ColorSpace.Bt709);
    }

    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }

    private ShaderResourceView[]? _pixelShaderResources;
    public override ShaderResourceView[]? PixelShaderResources => _pixelShaderResources;

    private RenderTargetView[]? _renderTargets;
    public override RenderTargetView[]? RenderTargets => _renderTargets;

    public override SamplerState? SamplerState { get; protected set; }

    public override IShaderBuffer[] VertexShaderConstantBuffers { get; }

    public override ShaderResourceView[]? VertexShaderResources => null;

    /// <summary>
    /// Null until the first SetInputOutput call; rebuilt there whenever the source size changes.
    /// </summary>
    private VertexSystemFullScreenPosUv? _vertexSystem;
    public override IVertexSystem? VertexSystem => _vertexSystem;

    public override ImageFormat InputFormat => _inputFormat;
    public override ImageFormat OutputFormat => _outputFormat;

    public override void Dispose()
    {
        if (_isDisposed)
            return;

        // The finally block makes sure base.Dispose runs and the flag is set even if one of the
        // child disposals throws.
        try
        {
            SamplerState?.Dispose();
            _vertexSystem?.Dispose();
            _parameters.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Point filtering never blends neighbouring texels, and clamp addressing keeps reads at the
    /// edges inside the texture.
    /// </summary>
    private readonly SamplerStateDescription _samplerStateDescription =
new()
{
    // Filtering
    Filter = SharpDX.Direct3D11.Filter.MinMagMipPoint,

    // Addressing / border
    AddressU = SharpDX.Direct3D11.TextureAddressMode.Clamp,
    AddressV = SharpDX.Direct3D11.TextureAddressMode.Clamp,
    AddressW = SharpDX.Direct3D11.TextureAddressMode.Clamp,
    BorderColor = SharpDX.Color.Black,

    // Comparison
    ComparisonFunction = SharpDX.Direct3D11.Comparison.Never,

    // Mip‑clamps
    MinimumLod = 0f,
    MaximumLod = float.MaxValue
};

    /// <summary>
    /// Serializes SetInputOutput so that two callers cannot interleave rebuilding the vertex system
    /// with rebinding textures and parameters.
    /// </summary>
    readonly Lock _syncRoot = new ();

    public void SetInputOutput(
        IEffectTexture srcTexture,
        IEffectTexture dstTexture
        )
    {
        ArgumentNullException.ThrowIfNull(srcTexture, nameof(srcTexture));
        ArgumentNullException.ThrowIfNull(dstTexture, nameof(dstTexture));

        using (_syncRoot.EnterScope())
        {
            // Only the source's dimensions are read; they size the vertex system and become
            // OutputSize.
            Size dims = new Size( srcTexture.Texture.Description.Width, srcTexture.Texture.Description.Height );
            // For example, a switch from 1920x1080 to 1280x720 disposes the old vertex system and
            // builds a new one, while an unchanged size reuses it.
            if (_vertexSystem is null || _vertexSystem.Size != dims)
            {
                _vertexSystem?.Dispose();
                _vertexSystem = new VertexSystemFullScreenPosUv( Device!.Value, VertexShaderBytes, dims );
            }
            
            // Validate input is F16
            if (srcTexture.Texture.Description.Format != SharpDX.DXGI.Format.R16G16B16A16_Float)
                throw new ArgumentException("DitherF16ToU8 requires F16 input texture", nameof(srcTexture));
            
            // Validate output is U8
            if (dstTexture.Texture.Description.Format != SharpDX.DXGI.Format.B8G8R8A8_UNorm)
                throw new ArgumentException("DitherF16ToU8 requires U8 output texture", nameof(dstTexture));

            // The format checks above throw before anything is rebound, but after the vertex
            // system may already have been rebuilt.
            _pixelShaderResources = [ srcTexture.ShaderResource ];
            _renderTargets = [ dstTexture.RenderTarget ];

            // The whole struct is replaced on every call, so Unused stays at its default.
            _parameters.Value = new Parameters
            {
                OutputSize = new Vector2(dims.Width, dims.Height),
                DitherStrength = DitherStrength
            };
            Output = dstTexture;
        }
    }

    /// <summary>
    /// A Vector2 plus two floats make 16 bytes, one full constant register; Unused only fills out
    /// that size.
    /// </summary>
    private struct Parameters : IEquatable<Parameters>
    {
        public Vector2 OutputSize;
        public float DitherStrength;
        public float Unused; // Padding for cbuffer alignment

        public readonly bool Equals(Parameters other) =>
            OutputSize.Equals(other.OutputSize)
            && DitherStrength.Equals(other.DitherStrength)
            && Unused.Equals(other.Unused);

        public override readonly bool Equals(object? obj) => obj is Parameters other && Equals(other);

        /// <summary>
        /// Combines the field hashes with a fixed multiplier, so equal structs (per Equals) hash
        /// alike.
        /// </summary>
        public override readonly int GetHashCode()
        {
            int hash = OutputSize.GetHashCode();
            hash = hash * -1521134295 + DitherStrength.GetHashCode();
            hash = hash * -1521134295 + Unused.GetHashCode();
            return hash;
        }

        public static bool operator ==(Parameters left, Parameters right) => left.Equals(right);
        public static bool operator !=(Parameters left, Parameters right) => !(left == right);

        public override readonly string ToString() =>
            $"Parameters {{ OutputSize = {OutputSize}, DitherStrength = {DitherStrength}, Unused = {Unused} }}";
    }
}
