/*
 * Runs a single-pass local tone-map combine that draws a full-screen quad, reading a source
 * texture, a base texture and optionally a history texture, and writing the result into a
 * destination render target. SetParameters copies filter settings into one constant buffer and
 * keeps the temporal blend aside. SetInputOutput then, under a lock, resizes the vertex system,
 * fills the second buffer from the frame size and history state, and binds the views and formats.
 * The temporal blend reaches the shader only through SetInputOutput, so a change made by
 * SetParameters takes effect at the next SetInputOutput call.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;
using MelraLin.Utils;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using Vector2 = SharpDX.Vector2;
using Vector3 = SharpDX.Vector3;

namespace MelraLin.Video.Filtering.DirectX.Effects;

internal sealed class LocalToneMapCombineDx : EffectSinglePassDxShader, IEffectSimple
{
    private const string ShaderResourceName = "DirectX.Effects.LocalToneMap.hlsl";

    private readonly ShaderConstantBuffer<EnvParams> _env;
    private readonly ShaderConstantBuffer<LtmParams> _ltm;
    private bool _isDisposed;
    private ImageFormat _inputFormat;
    private ImageFormat _outputFormat;
    private ShaderResourceView[] _pixelShaderResources;
    private RenderTargetView[] _renderTargets;

    private VertexSystemFullScreenPosUv _vertexSystem;
    private readonly VideoLocalToneMapDebugModeEnum _debugMode;
    /// <summary>
    /// U and V clamp, so taps past the edge repeat the edge texels instead of wrapping to the far
    /// side; the border colour applies only under Border addressing.
    /// </summary>
    private readonly SamplerStateDescription _sampler = new()
    {
        Filter = Filter.MinMagMipLinear,
        AddressU = TextureAddressMode.Clamp,
        AddressV = TextureAddressMode.Clamp,
        AddressW = TextureAddressMode.Wrap,
        BorderColor = Color.Red,
        ComparisonFunction = Comparison.Never,
        MinimumLod = 0,
        MaximumLod = float.MaxValue
    };

    /// <summary>
    /// The debug mode is compiled into the pixel shader source here, so a different mode needs a
    /// new instance.
    /// </summary>
    public LocalToneMapCombineDx(Ref<Device> device,
                                 IShaderCompiler compiler,
                                 VideoLocalToneMapDebugModeEnum debugMode = VideoLocalToneMapDebugModeEnum.Off) :
        base(device,
             compiler,
             new LocalToneMapShaderSource(debugMode, ShaderResourceName, "PS"),
             new VertexShaderSourceEmbeddedResource(ShaderResourceName, "VS"),
             computeShaderSource: null,
             vsProfile: "vs_5_0",
             psProfile: "ps_5_0",
             csProfile: "cs_5_0")
    {
        _debugMode = debugMode;
        // no history / staging allocations here
        _env = new ShaderConstantBuffer<EnvParams>(device.Value, default);
        // The LTM buffer starts from Default so the shader sees usable values before SetParameters
        // is first called; the env buffer stays zeroed until SetInputOutput fills it.
        _ltm = new ShaderConstantBuffer<LtmParams>(device.Value, LtmParams.Default());

        SamplerState = new SamplerState(device.Value, _sampler);
        // Both stages get the same two buffer objects in the same order, env first and then ltm.
        PixelShaderConstantBuffers = new IShaderBuffer[] { _env, _ltm };
        VertexShaderConstantBuffers = new IShaderBuffer[] { _env, _ltm };
        // These 8-bit formats hold only until SetInputOutput derives them from the source texture.
        _inputFormat = new ImageFormat(ImagePixelFormatEnum.R8G8B8A8_Unorm,
                                       MelraLin.MotionCatalyst.DomainModel.Video.ColorRange.Full,
                                       MelraLin.MotionCatalyst.DomainModel.Video.ColorSpace.Bt709);
        _outputFormat = new ImageFormat(ImagePixelFormatEnum.R8G8B8A8_Unorm,
                                        MelraLin.MotionCatalyst.DomainModel.Video.ColorRange.Full,
                                        MelraLin.MotionCatalyst.DomainModel.Video.ColorSpace.Bt709);
    }

    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }
    public override IShaderBuffer[] VertexShaderConstantBuffers { get; }
    /// <summary>
    /// Null until SetInputOutput binds views.
    /// </summary>
    public override ShaderResourceView[] PixelShaderResources => _pixelShaderResources;
    public override RenderTargetView[] RenderTargets => _renderTargets;
    public override SamplerState SamplerState { get; protected set; }
    public override IVertexSystem VertexSystem => _vertexSystem;
    public override ShaderResourceView[] VertexShaderResources => null;
    public override ImageFormat InputFormat => _inputFormat;
    public override ImageFormat OutputFormat => _outputFormat;
    public VideoLocalToneMapDebugModeEnum DebugMode => _debugMode;

    public void SetParameters(VideoLocalToneMapFilter cfg)
    {
        // Value is a struct, so the fields are edited on a copy and written back at the end;
        // without that assignment the buffer would keep its old values, and the untouched padding
        // field is carried over as is.
        var p = _ltm.Value;
        p.Strength         = cfg.Strength;
        p.DetailContrast   = cfg.DetailContrast;
        p.LocalVsGlobalMix = cfg.LocalVsGlobalBalance;
        p.MidtonePivot     = cfg.MidtonePivot;
        p.ShadowBoost      = cfg.ShadowBoost;
        p.HighlightCompress= cfg.HighlightCompress;
        p.MinLocalGain     = cfg.MinLocalGain;
        p.MaxLocalGain     = cfg.MaxLocalGain;
        p.EdgeStop         = cfg.EdgeStop;
        p.ChrominancePreserve = cfg.ChrominancePreserve;
        // Stored as 0 or 1 in a 4-byte uint so it fills exactly one 32-bit slot of the buffer
        // layout.
        p.OperateOnLuma    = (uint)(cfg.OperateOnLuma ? 1u : 0u);
        p.NoiseFloor       = cfg.NoiseFloor;
        p.Luma             = new Vector3(cfg.LumaCoeffs.X, cfg.LumaCoeffs.Y, cfg.LumaCoeffs.Z);
        _ltm.Value = p;
        // TemporalBlend has no field in LtmParams; it goes into EnvParams on the next
        // SetInputOutput.
        _temporalBlend = cfg.TemporalBlend;
    }

    private readonly System.Threading.Lock _syncRoot = new();
    private float _temporalBlend;

    public void SetInputOutput(IEffectTexture src, IEffectTexture baseTex, IEffectTexture dst)
    {
        // With no history view, HistoryValid is always written as 0 and only two views are bound.
        SetInputOutput(src, baseTex, dst, historySrv: null, historyValid: false);
    }

    // Extended version with optional history
    public void SetInputOutput(IEffectTexture src, IEffectTexture baseTex, IEffectTexture dst, ShaderResourceView historySrv, bool historyValid)
    {
        ArgumentNullException.ThrowIfNull(src);
        ArgumentNullException.ThrowIfNull(baseTex);
        ArgumentNullException.ThrowIfNull(dst);

        lock (_syncRoot)
        {
            // Only the source size counts; the base and destination sizes are not checked against
            // it.
            var normalizedSize = new Size(src.Texture.Description.Width, src.Texture.Description.Height);

            // Reused while the size is the same; going from 1920x1080 to 1280x720 disposes the old
            // vertex system and builds a new one.
            if (_vertexSystem is null || _vertexSystem.Size != normalizedSize)
            {
                _vertexSystem?.Dispose();
                _vertexSystem = new VertexSystemFullScreenPosUv(
                    Device.Value, VertexShaderBytes, normalizedSize);
            }

            // For 1920x1080, PixelSize is about (0.000521, 0.000926). HistoryValid is 1 only when
            // the caller marks history valid, a view is given and the blend is above 0, so a blend
            // of 0 turns history off even when a view is passed.
            _env.Value = new EnvParams
            {
                PixelSize = new Vector2(1f / normalizedSize.Width, 1f / normalizedSize.Height),
                HistoryValid = (historyValid && historySrv != null && _temporalBlend > 0f) ? 1u : 0u,
                TemporalBlend = _temporalBlend
            };

            // bind SRVs: src, base, history (if provided)
            _pixelShaderResources = historySrv != null
                ? new ShaderResourceView[] { src.ShaderResource, baseTex.ShaderResource, historySrv }
                : new ShaderResourceView[] { src.ShaderResource, baseTex.ShaderResource };

            _renderTargets = new[] { dst.RenderTarget };

            // Only R16G16B16A16_Float is recognised; every other source format is reported as
            // R8G8B8A8_Unorm, and the output format copies the input rather than reading the
            // destination texture.
            var inputPixelFormat = src.Texture.Description.Format == SharpDX.DXGI.Format.R16G16B16A16_Float
                ? ImagePixelFormatEnum.R16G16B16A16_Float
                : ImagePixelFormatEnum.R8G8B8A8_Unorm;
            _inputFormat = new ImageFormat(inputPixelFormat, MelraLin.MotionCatalyst.DomainModel.Video.ColorRange.Full, MelraLin.MotionCatalyst.DomainModel.Video.ColorSpace.Bt709);
            _outputFormat = new ImageFormat(inputPixelFormat, MelraLin.MotionCatalyst.DomainModel.Video.ColorRange.Full, MelraLin.MotionCatalyst.DomainModel.Video.ColorSpace.Bt709);
            Output = dst;
        }
    }

    public override void Dispose()
    {
        // Repeated calls return here, so resources are released once.
        if (_isDisposed)
        {
            return;
        }

        // The finally block runs base.Dispose and sets the flag even if releasing one of the
        // resources throws.
        try
        {
            SamplerState?.Dispose();
            _vertexSystem?.Dispose();
            _env.Dispose();
            _ltm.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    // =========================== CB structs ==============================
    
    [StructLayout(LayoutKind.Sequential, Pack = 16)]
    private record struct EnvParams
    {
        public Vector2 PixelSize; // 1/w, 1/h (8 bytes)
        /// <summary>
        /// With the 8-byte PixelSize these two fields fill bytes 8 to 15, so the struct is exactly
        /// one 16-byte constant register.
        /// </summary>
        public uint HistoryValid;
        public float TemporalBlend;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 16)]
    private record struct LtmParams
    {
        // bytes 0..63
        public float Strength;
        public float DetailContrast;
        public float LocalVsGlobalMix;
        public float MidtonePivot;

        public float ShadowBoost;
        public float HighlightCompress;
        public float MinLocalGain;
        public float MaxLocalGain;

        public float EdgeStop;
        public float ChrominancePreserve;
        public uint  OperateOnLuma;
        public float NoiseFloor;

        /// <summary>
        /// The padding float completes the fourth 16-byte row, making the struct 64 bytes, a
        /// multiple of 16 as constant buffers require.
        /// </summary>
        public Vector3 Luma; public float _pad0; // 16

        /// <summary>
        /// The Luma weights are the BT.709 luma coefficients and sum to 1.
        /// </summary>
        public static LtmParams Default() => new()
        {
            Strength = 1.0f,
            DetailContrast = 1.0f,
            LocalVsGlobalMix = 1.0f,
            MidtonePivot = 0.5f,

            ShadowBoost = 0.3f,
            HighlightCompress = 0.3f,
            MinLocalGain = 0.5f,
            MaxLocalGain = 2.0f,

            EdgeStop = 0.25f,
            ChrominancePreserve = 1.0f,
            OperateOnLuma = 1,
            NoiseFloor = 0.01f,

            Luma = new Vector3(0.2126f, 0.7152f, 0.0722f)
        };
    }
}
