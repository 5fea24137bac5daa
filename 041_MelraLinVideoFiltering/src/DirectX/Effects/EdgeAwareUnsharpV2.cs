/*
 * Runs a single-pass Direct3D 11 sharpening effect that samples a source texture and a mask
 * texture and draws into a destination. Two constant buffers are shared by the vertex and pixel
 * stages. EnvParams carries the texel size and an edge-overlay flag, and SharpenParams carries the
 * strength and its limits. The tuning properties each copy SharpenParams, change one field and
 * write it back, while ApplyPreset replaces the whole struct. SetInputOutput runs under a lock: it
 * rebuilds the vertex system when the size changes, recomputes the texel size while keeping
 * ShowEdges, binds all three textures, and picks P016 or P010 formats from the source format.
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
using MelraLin.MotionCatalyst.DomainModel.Video;
using Vector2 = SharpDX.Vector2;
using Vector3 = SharpDX.Vector3;


internal sealed class EdgeAwareUnsharpV2 : EffectSinglePassDxShader, IEffectSimple
{
    private const string ShaderResourceName = "DirectX.Effects.EdgeAwareUnsharpV2.hlsl";

    /// <summary>
    /// Rewritten on each SetInputOutput call; only ShowEdges carries over between calls.
    /// </summary>
    private readonly ShaderConstantBuffer<EnvParams> _env; 
    /// <summary>
    /// Changed only through the tuning properties and ApplyPreset; SetInputOutput leaves it alone,
    /// so settings persist from frame to frame.
    /// </summary>
    private readonly ShaderConstantBuffer<SharpenParams> _sharpenParameters; 
    private bool _isDisposed = false;

    /// <summary>
    /// Not readonly, because SetInputOutput replaces both formats to match the source texture.
    /// </summary>
    private ImageFormat _inputFormat;
    private ImageFormat _outputFormat;

    public EdgeAwareUnsharpV2(
               Ref<Device> device,
        IShaderCompiler shaderCompiler
        ) : base(device,
                 shaderCompiler,
                 new PixelShaderSourceEmbeddedResource(ShaderResourceName, "PS"),
                 new VertexShaderSourceEmbeddedResource(ShaderResourceName, "VS"),
                 null,
                 "vs_5_0", "ps_5_0", "cs_5_0")
    {
        _env = new ShaderConstantBuffer<EnvParams>(device.Value, default);
        // A new instance starts with the Medium preset values.
        _sharpenParameters = new ShaderConstantBuffer<SharpenParams>(device.Value, SharpenParams.Preset(SharpenProfile.Medium));
        
        SamplerState = new SamplerState(device.Value, _samplerStateDescription);

        // Both buffers go to both stages in the same order.
        PixelShaderConstantBuffers = [_env, _sharpenParameters];
        VertexShaderConstantBuffers = [_env, _sharpenParameters ];
        
        _inputFormat = new ImageFormat(ImagePixelFormatEnum.P010, ColorRange.Full, ColorSpace.Bt709);
        _outputFormat = new ImageFormat(ImagePixelFormatEnum.P010, ColorRange.Full, ColorSpace.Bt709);
    }

    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }

    private ShaderResourceView[]? _pixelShaderResources;
    public override ShaderResourceView[]? PixelShaderResources => _pixelShaderResources;

    private RenderTargetView[]? _renderTargets;
    public override RenderTargetView[]? RenderTargets => _renderTargets;

    public override SamplerState? SamplerState { get; protected set; }

    public float Sharpness
    {
        get => _sharpenParameters.Value.Sharp;

        set
        {
            // Value hands back a copy of the struct, so the changed copy must be assigned back for
            // the buffer to see it; the other fields keep their values.
            SharpenParams temp = _sharpenParameters.Value;
            temp.Sharp = value;
            _sharpenParameters.Value = temp;
        }
    }
    /// <summary>
    /// Same copy, change and write-back pattern as Sharpness, applied to the EdgeStop field.
    /// </summary>
    public float EdgeStop
    {
        get => _sharpenParameters.Value.EdgeStop;
        set
        {
            SharpenParams temp = _sharpenParameters.Value;
            temp.EdgeStop = value;
            _sharpenParameters.Value = temp;
        }
    }

    /// <summary>
    /// Same copy, change and write-back pattern, applied to HaloClamp.
    /// </summary>
    public float HaloClamp
    {

        get => _sharpenParameters.Value.HaloClamp;
        set
        {
            SharpenParams temp = _sharpenParameters.Value;
            temp.HaloClamp = value;
            _sharpenParameters.Value = temp;
        }

    }
    /// <summary>
    /// Same pattern, applied to NoiseSigma.
    /// </summary>
    public float NoiseSigma
    {
        get => _sharpenParameters.Value.NoiseSigma;
        set
        {
            SharpenParams temp = _sharpenParameters.Value;
            temp.NoiseSigma = value;
            _sharpenParameters.Value = temp;
        }

    }
    /// <summary>
    /// Exposed under a different name from the field it writes, SatProtect.
    /// </summary>
    public float SaturationGuard
    {
        get => _sharpenParameters.Value.SatProtect;
        set
        {
            SharpenParams temp = _sharpenParameters.Value;
            temp.SatProtect = value;
            _sharpenParameters.Value = temp;
        }

    }
    /// <summary>
    /// The buffer field is a uint, so the flag is stored as 1 or 0, and any nonzero value reads
    /// back as true.
    /// </summary>
    public bool ShowEdges
    {
        get => _env.Value.ShowEdges != 0;
        set
        {
            EnvParams temp = _env.Value;
            temp.ShowEdges = value ? 1u : 0u;
            _env.Value = temp;
        }
    }


    /// <summary>
    /// Overwrites all five tuning fields, discarding earlier property changes; ShowEdges lives in
    /// EnvParams and is not affected.
    /// </summary>
    public void ApplyPreset(SharpenProfile profile)
    {
            _sharpenParameters.Value = SharpenParams.Preset(profile);
    }

    /// <summary>
    /// Scales the strength by the square root of the pixel-count ratio to 1920x1080. For 3840x2160
    /// the ratio is 4 and the scale is 2, so 1.0 becomes 2.0; for 1280x720 the ratio is about 0.444
    /// and the scale about 0.667.
    /// </summary>
    public void SetNormalizedStrength(float baseSharp1080p, int width, int height)
    {
        float scale = MathF.Sqrt((width * height) / (1920f * 1080f));
        Sharpness = baseSharp1080p * scale;
    }
    public override IShaderBuffer[] VertexShaderConstantBuffers { get; }

    public override ShaderResourceView[]? VertexShaderResources => null;

    private VertexSystemFullScreenPosUv? _vertexSystem;
    public override IVertexSystem? VertexSystem => _vertexSystem;

    public override ImageFormat InputFormat => _inputFormat;
    public override ImageFormat OutputFormat => _outputFormat;

    public override void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            // Releases this class's own resources before the base class's, in a try so that
            // base.Dispose still runs if one of them throws.
            SamplerState?.Dispose();
            _vertexSystem?.Dispose();
            _env.Dispose();
            _sharpenParameters.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Linear filtering blends neighbouring texels and mip levels; U and V clamp at the texture
    /// edges.
    /// </summary>
    private readonly SamplerStateDescription _samplerStateDescription =
new()
{
    // Filtering
    Filter = SharpDX.Direct3D11.Filter.MinMagMipLinear,

    // Addressing / border
    AddressU = SharpDX.Direct3D11.TextureAddressMode.Clamp,
    AddressV = SharpDX.Direct3D11.TextureAddressMode.Clamp,
    AddressW = SharpDX.Direct3D11.TextureAddressMode.Wrap,
    BorderColor = SharpDX.Color.Red,

    // Comparison
    ComparisonFunction = SharpDX.Direct3D11.Comparison.Never,

    // Mip‑clamps
    MinimumLod = 0f,
    MaximumLod = float.MaxValue
};

    /// <summary>
    /// Serializes SetInputOutput so that the vertex system rebuild, the buffer writes and the
    /// bindings from one call are not mixed with another call's.
    /// </summary>
    private readonly Lock _syncRoot = new ();

    public void SetInputOutput(
        IEffectTexture srcTexture,
        IEffectTexture maskTexture,
        IEffectTexture dstTexture
        )
    {
        ArgumentNullException.ThrowIfNull(srcTexture, nameof(srcTexture));
        ArgumentNullException.ThrowIfNull(maskTexture, nameof(maskTexture));
        ArgumentNullException.ThrowIfNull(dstTexture, nameof(dstTexture));

        using (_syncRoot.EnterScope())
        {
            Size dims = new Size( srcTexture.Texture.Description.Width, srcTexture.Texture.Description.Height );
            // Recreated only when the source width or height differs from the current vertex
            // system's size.
            if (_vertexSystem is null || _vertexSystem.Size != dims)
            {
                _vertexSystem?.Dispose();
                _vertexSystem = new VertexSystemFullScreenPosUv( Device.Value, VertexShaderBytes, dims );
            }

            // --- Set custom parameters ---
            var w = srcTexture.Texture.Description.Width;
            // These are the same values used for dims, read again for the texel-size calculation.
            var h = srcTexture.Texture.Description.Height;

            // A new EnvParams replaces the old one below, so the current ShowEdges is read first
            // and copied across; otherwise the overlay flag would reset to off.
            var current = _env.Value;

            // PixelSize is the reciprocal of the dimensions; for 1920x1080 it is about (0.000521,
            // 0.000926), one texel in UV units.
            _env.Value = new EnvParams
            {
                PixelSize = new Vector2(1f / w, 1f / h),
                ShowEdges = current.ShowEdges
            };
            // ------------------------------

            _pixelShaderResources = [ srcTexture.ShaderResource, maskTexture.ShaderResource ];
            // The source view comes first and the mask second; the mask's size and format are not
            // checked here.
            _renderTargets = [ dstTexture.RenderTarget ];
            
            // Determine pixel format based on texture format
            var pixelFormat = srcTexture.Texture.Description.Format == SharpDX.DXGI.Format.R16G16B16A16_Float
                ? ImagePixelFormatEnum.P016
                : ImagePixelFormatEnum.P010;
            
            // An R16G16B16A16_Float source selects P016, and any other source format selects P010;
            // input and output always get the same format.
            _inputFormat = new ImageFormat(pixelFormat, ColorRange.Full, ColorSpace.Bt709);
            _outputFormat = new ImageFormat(pixelFormat, ColorRange.Full, ColorSpace.Bt709);
            
            // Exposes the destination as this effect's result once the bindings above are in
            // place.
            Output = dstTexture;
        }
    }

    /// <summary>
    /// A Vector2 plus two uints make 16 bytes, one constant register.
    /// </summary>
    private struct EnvParams : IEquatable<EnvParams>
    {
        public Vector2 PixelSize;
        public uint ShowEdges; // 0 = normal, 1 = edge overlay
        /// <summary>
        /// Being readonly, it can't be set in an object initializer, so it always stays zero.
        /// </summary>
        public readonly uint Unused; // this is the padding!

        public readonly bool Equals(EnvParams other) =>
            PixelSize.Equals(other.PixelSize)
            && ShowEdges.Equals(other.ShowEdges)
            && Unused.Equals(other.Unused);

        public override readonly bool Equals(object? obj) => obj is EnvParams other && Equals(other);

        public override readonly int GetHashCode()
        {
            int hash = PixelSize.GetHashCode();
            hash = hash * -1521134295 + ShowEdges.GetHashCode();
            hash = hash * -1521134295 + Unused.GetHashCode();
            return hash;
        }

        public static bool operator ==(EnvParams left, EnvParams right) => left.Equals(right);
        public static bool operator !=(EnvParams left, EnvParams right) => !(left == right);

        public override readonly string ToString() =>
            $"EnvParams {{ PixelSize = {PixelSize}, ShowEdges = {ShowEdges}, Unused = {Unused} }}";
    }

    /// <summary>
    /// Five floats plus a Vector3 make 32 bytes, two full constant registers; Unused is readonly
    /// and so always zero.
    /// </summary>
    private struct SharpenParams : IEquatable<SharpenParams>
    {
        public float Sharp;   // amount
        public float EdgeStop;   // edge-awareness
        public float HaloClamp;   // cap blur magnitude
        public float NoiseSigma;   // noise deadzone
        public float SatProtect;   // saturation sensitivity
        public readonly Vector3 Unused; //padding

        /// <summary>
        /// The default arm gives any profile not listed here the same values as Medium. Legacy and
        /// Turbo both set EdgeStop to 1e6 and zero out noise and saturation protection, and they
        /// differ only in Sharp.
        /// </summary>
        public static SharpenParams Preset(SharpenProfile p)
        {
            return p switch
            {
                SharpenProfile.Legacy => new SharpenParams
                {
                    Sharp = 1.00f,
                    EdgeStop = 1e6f,        // effectively disables edge gating
                    HaloClamp = 1.0f,        // no clamping
                    NoiseSigma = 0.0f,       // no deadzone
                    SatProtect = 0.0f        // no color safety
                },

                SharpenProfile.Low => new SharpenParams
                {
                    Sharp = 0.7f,
                    EdgeStop = 0.3f,
                    HaloClamp = 0.35f,
                    NoiseSigma = 0.01f,
                    SatProtect = 0.05f
                },

                SharpenProfile.Medium => new SharpenParams
                {
                    Sharp = 1.0f,
                    EdgeStop = 0.25f,
                    HaloClamp = 0.3f,
                    NoiseSigma = 0.01f,
                    SatProtect = 0.05f
                },

                SharpenProfile.High => new SharpenParams
                {
                    Sharp = 1.3f,
                    EdgeStop = 0.22f,
                    HaloClamp = 0.28f,
                    NoiseSigma = 0.012f,
                    SatProtect = 0.05f
                },

                SharpenProfile.Strong => new SharpenParams
                {
                    Sharp = 1.6f,
                    EdgeStop = 0.20f,
                    HaloClamp = 0.25f,
                    NoiseSigma = 0.014f,
                    SatProtect = 0.06f
                },

                SharpenProfile.Crisp => new SharpenParams
                {
                    Sharp = 1.4f,
                    EdgeStop = 0.22f,
                    HaloClamp = 0.25f,
                    NoiseSigma = 0.012f,
                    SatProtect = 0.04f
                },


                SharpenProfile.Safe => new SharpenParams
                {
                    Sharp = 0.8f,
                    EdgeStop = 0.35f,
                    HaloClamp = 0.40f,
                    NoiseSigma = 0.008f,
                    SatProtect = 0.06f
                },

                SharpenProfile.StrongPlus => new SharpenParams
                {
                    Sharp = 2.2f,
                    EdgeStop = 0.45f,     //   - allow more strength near edges
                    HaloClamp = 0.45f,     //   - allow bigger halo swing
                    NoiseSigma = 0.010f,    // - keep texture while sharpening
                    SatProtect = 0.04f     // - prevent color drift
                },

                SharpenProfile.Turbo => new SharpenParams()
                {
                    Sharp = 3.00f,
                    EdgeStop = 1e6f,        // effectively disables edge gating
                    HaloClamp = 1.0f,        // no clamping
                    NoiseSigma = 0.0f,       // no deadzone
                    SatProtect = 0.0f        // no color safety
                },

                _ => new SharpenParams
                {
                    Sharp = 1.0f,
                    EdgeStop = 0.25f,
                    HaloClamp = 0.30f,
                    NoiseSigma = 0.01f,
                    SatProtect = 0.05f
                }
            };

        }

        /// <summary>
        /// Compares exact float values, padding included, so any bitwise-unequal field makes two
        /// parameter sets unequal.
        /// </summary>
        public readonly bool Equals(SharpenParams other) =>
            Sharp.Equals(other.Sharp)
            && EdgeStop.Equals(other.EdgeStop)
            && HaloClamp.Equals(other.HaloClamp)
            && NoiseSigma.Equals(other.NoiseSigma)
            && SatProtect.Equals(other.SatProtect)
            && Unused.Equals(other.Unused);

        public override readonly bool Equals(object? obj) => obj is SharpenParams other && Equals(other);

        /// <summary>
        /// Folds each field's hash in turn with the same multiplier used by the other parameter
        /// structs.
        /// </summary>
        public override readonly int GetHashCode()
        {
            int hash = Sharp.GetHashCode();
            hash = hash * -1521134295 + EdgeStop.GetHashCode();
            hash = hash * -1521134295 + HaloClamp.GetHashCode();
            hash = hash * -1521134295 + NoiseSigma.GetHashCode();
            hash = hash * -1521134295 + SatProtect.GetHashCode();
            hash = hash * -1521134295 + Unused.GetHashCode();
            return hash;
        }

        public static bool operator ==(SharpenParams left, SharpenParams right) => left.Equals(right);
        public static bool operator !=(SharpenParams left, SharpenParams right) => !(left == right);

        public override readonly string ToString() =>
            $"SharpenParams {{ Sharp = {Sharp}, EdgeStop = {EdgeStop}, HaloClamp = {HaloClamp}, NoiseSigma = {NoiseSigma}, SatProtect = {SatProtect}, Unused = {Unused} }}";
    }
}
