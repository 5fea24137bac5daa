/*
 * Grades colour in a single full-screen Direct3D 11 pass, driven by one constant buffer that both
 * the vertex and pixel shaders read, a linear clamped sampler and a vertex system sized to the
 * source. SetInputOutput binds the source texture as the pixel shader resource and the destination
 * as the render target, rebuilds the vertex system when the source size changes and derives both
 * formats from the source texture. SetParameters copies the buffer's current value, rewrites the
 * white balance, colour matrix, gamma, saturation and tone-map fields, then stores the copy back
 * in one assignment. VertexSystem yields null until SetInputOutput has run, because the
 * null-forgiving operator only silences the compiler warning.
 */
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using TelnoRen.Utilities.Ref;
using Vector2 = SharpDX.Vector2;
using Vector3 = SharpDX.Vector3;

#pragma warning disable IDE1006

namespace MelraLin.Video.Filtering.DirectX.Effects;

internal sealed class ColorGradeEffect : EffectSinglePassDxShader, IEffectSimple, IEffectProcessor
{
    /// <summary>
    /// One embedded HLSL file feeds both shader stages, which are told apart only by the entry
    /// points "PS" and "VS" passed to the base constructor.
    /// </summary>
    private const string ShaderResourceName = @"DirectX.Effects.ColorGradeEffect.hlsl";
    /// <summary>
    /// Set in the finally block, so a later Dispose call returns early even if disposing a child
    /// resource threw.
    /// </summary>
    private bool _isDisposed;
    
    /// <summary>
    /// Both view arrays stay null until SetInputOutput replaces them, and the overriding properties
    /// below return them as they are.
    /// </summary>
    private ShaderResourceView[]? _pixelShaderResources;
    private RenderTargetView[]? _renderTargets;
    private VertexSystemFullScreenPosUv? _vertexSystem;

    /// <summary>
    /// Start as full-range BGRA BT.709 and are replaced on each SetInputOutput call, based on the
    /// source texture's format.
    /// </summary>
    private ImageFormat _inputFormat;
    private ImageFormat _outputFormat;

    /// <summary>
    /// Clamp on U and V stops edge texels from blending with the opposite edge; BorderColor only
    /// matters with Border addressing, so it is never sampled with these settings.
    /// </summary>
    private readonly SamplerStateDescription _samplerStateDescription = new SamplerStateDescription
    {
        Filter = Filter.MinMagMipLinear,
        AddressU = TextureAddressMode.Clamp,
        AddressV = TextureAddressMode.Clamp,
        AddressW = TextureAddressMode.Wrap,
        BorderColor = Color.Red,
        ComparisonFunction = Comparison.Never,
        MinimumLod = 0f,
        MaximumLod = float.MaxValue
    };

    /// <summary>
    /// Serialises SetInputOutput, so the vertex system, view arrays, formats and Output are swapped
    /// together.
    /// </summary>
    private readonly Lock _syncRoot = new();

    /// <summary>
    /// No compute shader is supplied, and all three profiles target shader model 5.0.
    /// </summary>
    public ColorGradeEffect(Ref<Device> device, IShaderCompiler shaderCompiler) : base(device, shaderCompiler,
        pixelShaderSource: new PixelShaderSourceEmbeddedResource(ShaderResourceName, "PS"),
        vertexShaderSource: new VertexShaderSourceEmbeddedResource(ShaderResourceName, "VS"),
        computeShaderSource: null,
        @"vs_5_0", @"ps_5_0", @"cs_5_0")
    {
        // Every stage starts disabled with identity matrices, matching the values SetParameters
        // writes when a settings object is null. Tone_Luma holds the BT.709 luma weights.
        Parameters = new ShaderConstantBuffer<ColorGradeParameters>(device.Value, new ColorGradeParameters
        {
            InputIsLinear = 0u,
            WB_MRow0 = new Vector4(1, 0, 0, 0),
            WB_MRow1 = new Vector4(0, 1, 0, 0),
            WB_MRow2 = new Vector4(0, 0, 1, 0),
            WB_Strength = 1f,
            WB_Enable = 0u,
            CCM_Row0 = new Vector4(1, 0, 0, 0),
            CCM_Row1 = new Vector4(0, 1, 0, 0),
            CCM_Row2 = new Vector4(0, 0, 1, 0),
            CCM_UseOffset = 0u,
            CCM_ClampMode = 1u,
            CCM_Enable = 0u,
            Gamma_TransferMode = (int)GammaTransferMode.PowerLaw,
            Gamma_Value = 2.2f,
            Gamma_Enable = 0u,
            Saturation = 1f,
            Saturation_Enable = 0u,
            Tone_Mode = (int)VideoToneMapFilter.ToneMapMode.Off,
            Tone_Enable = 0u,
            Tone_Exposure = 1f,
            Tone_WhitePoint = 4f,
            Tone_K = 1f,
            Tone_LumaPreserve = 1u,
            Tone_HighlightDesatStart = 0.9f,
            Tone_HighlightDesatStrength = 0.35f,
            Tone_HighlightCompress = 0f,
            Tone_ShadowBoost = 0f,
            Tone_ShadowDesatStart = 0.12f,
            Tone_ShadowDesatStrength = 0.35f,
            Tone_GlobalContrast = 1f,
            Tone_GlobalPivot = 0.5f,
            Tone_Luma = new Vector3(0.2126f, 0.7152f, 0.0722f),
            _Tone_Pad2 = 0f
        }, ResourceUsage.Default, CpuAccessFlags.None, ResourceOptionFlags.None, 0);

        // The same buffer is bound to both stages, so a single update reaches both shaders.
        PixelShaderConstantBuffers = new IShaderBuffer[] { Parameters };
        VertexShaderConstantBuffers = new IShaderBuffer[] { Parameters };

        SamplerState = new SamplerState(device.Value, _samplerStateDescription);

        _inputFormat = new ImageFormat(
            ImagePixelFormatEnum.BGRA,
            ColorRange.Full,
            ColorSpace.BT709);

        _outputFormat = new ImageFormat(
            ImagePixelFormatEnum.BGRA,
            ColorRange.Full,
            ColorSpace.BT709);
    }

    public ShaderConstantBuffer<ColorGradeParameters> Parameters { get; }
    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }
    public override ShaderResourceView[]? PixelShaderResources => _pixelShaderResources;
    public override RenderTargetView[]? RenderTargets => _renderTargets;
    public override SamplerState? SamplerState { get; protected set; }
    public override IShaderBuffer[] VertexShaderConstantBuffers { get; }
    public override ShaderResourceView[]? VertexShaderResources => null;
    public override IVertexSystem VertexSystem => _vertexSystem!;
    public override ImageFormat InputFormat => _inputFormat;
    public override ImageFormat OutputFormat => _outputFormat;

    public override void Dispose()
    {
        // A second call does nothing, so the resources and the base class are released only once.
        if (_isDisposed) return;

        try
        {
            SamplerState?.Dispose();
            _vertexSystem?.Dispose();
            Parameters.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Sets the source and destination textures for the effect.
    /// </summary>
    /// <param name="srcTexture">The source texture (Input).</param>
    /// <param name="dstTexture">The destination texture (Output).</param>
    public void SetInputOutput(IEffectTexture srcTexture, IEffectTexture dstTexture)
    {
        ArgumentNullException.ThrowIfNull(srcTexture);
        ArgumentNullException.ThrowIfNull(srcTexture.ShaderResource);
        ArgumentNullException.ThrowIfNull(dstTexture);
        ArgumentNullException.ThrowIfNull(dstTexture.RenderTarget);

        lock (_syncRoot)
        {
            // The vertex system is sized from the source texture, not the destination.
            var outSize = new Size(srcTexture.Texture.Description.Width, srcTexture.Texture.Description.Height);
        
            // With a 1920x1080 source, the first call builds the vertex system and later 1920x1080
            // calls reuse it; a 1280x720 source disposes it and builds a new one.
            if (_vertexSystem == null || _vertexSystem.Size != outSize)
            {
                _vertexSystem?.Dispose();
                _vertexSystem = new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes, outSize);
            }
            
            _pixelShaderResources = new ShaderResourceView[] { srcTexture.ShaderResource };
            _renderTargets = new RenderTargetView[] { dstTexture.RenderTarget };

            // An R16G16B16A16_Float source is reported as RGBA and every other DXGI format as
            // BGRA; input and output always get the same format.
            var srcFormat = srcTexture.Texture.Description.Format == SharpDX.DXGI.Format.R16G16B16A16_Float
                ? ImagePixelFormatEnum.RGBA  : ImagePixelFormatEnum.BGRA;
        
            _inputFormat = new ImageFormat(srcFormat, ColorRange.Full, ColorSpace.BT709);
            _outputFormat = new ImageFormat(srcFormat, ColorRange.Full, ColorSpace.BT709);
            
            Output = dstTexture;
        }
    }
    public void SetParameters(bool isInputLinear, 
        VideoWhiteBalanceFilter? wbSettings, 
        VideoColorCorrectionMatrixFilter? ccmSettings,
        VideoGammaFilter? gammaSettings, 
        VideoColorSaturationFilter? saturationSettings,
        VideoToneMapFilter? toneSettings)
    {

        // ColorGradeParameters is a struct, so this is a local copy; nothing reaches the buffer
        // until the copy is written back at the end, and any throw below leaves Parameters
        // unchanged.
        var parameters = Parameters.Value;
        
        parameters.InputIsLinear = isInputLinear ? 1u : 0u;
        
        // --- WHITE BALANCE (Pass 1 Gains or Matrix) ---
        if (wbSettings is not null)
        {
            if (wbSettings.Mode == WhiteBalanceMode.MatrixBradford)
            {
                // The three out rows are copied into the SharpDX Vector4 fields component by
                // component, including their W values.
                ColorScience.BuildAdaptationMatrix(
                    wbSettings.Kelvin,
                    wbSettings.TintDuv,
                    wbSettings.UseBradford,
                    out var r0,
                    out var r1,
                    out var r2);

                parameters.WB_MRow0 = new Vector4(r0.X, r0.Y, r0.Z, r0.W);
                parameters.WB_MRow1 = new Vector4(r1.X, r1.Y, r1.Z, r1.W);
                parameters.WB_MRow2 = new Vector4(r2.X, r2.Y, r2.Z, r2.W);
            }
            else
            {
                // Diagonal gains in rows
                parameters.WB_MRow0 = new Vector4(wbSettings.GainR, 0, 0, 0);
                parameters.WB_MRow1 = new Vector4(0, wbSettings.GainG, 0, 0);
                parameters.WB_MRow2 = new Vector4(0, 0, wbSettings.GainB, 0);
            }

            parameters.WB_Strength = wbSettings.Strength;
            parameters.WB_Enable = 1;
        }
        else
        {
            // Identity rows with WB_Enable = 0 restore the constructor defaults.
            parameters.WB_MRow0 = new Vector4(1, 0, 0, 0);
            parameters.WB_MRow1 = new Vector4(0, 1, 0, 0);
            parameters.WB_MRow2 = new Vector4(0, 0, 1, 0);
            parameters.WB_Strength = 1f;
            parameters.WB_Enable = 0;
        }
        
        // --- COLOR CORRECTION MATRIX (Pass 2) ---
        if (ccmSettings != null)
        {
            // A mode outside the two handled cases throws here, before any field of the buffer is
            // changed.
            float[]? ccmMatrix = ccmSettings.Mode switch
            {
                VideoColorCorrectionMatrixFilter.CcmMode.SensorProfile =>
                    CameraSensorDatabase.GetCcmMatrixFromSensorType(ccmSettings.SensorType),

                VideoColorCorrectionMatrixFilter.CcmMode.CustomMatrix3x3 =>
                    ccmSettings.CustomMatrix3x3,

                _ => throw new ArgumentOutOfRangeException(nameof(ccmSettings.Mode), ccmSettings.Mode,
                    "Unknown CCM mode")
            };

            // A null result from the sensor lookup, a missing custom matrix or a length other than
            // 9 all throw.
            if (ccmMatrix == null || ccmMatrix.Length != 9)
            {
                throw new ArgumentException("CCM Matrix3x3 must have 9 elements (row-major).");
            }

            // The offset is used only when it has exactly three entries; a null or wrong-length
            // array silently disables it and leaves the W lanes at zero. For example, an offset of
            // {0.01, 0, -0.02} puts 0.01 in Row0.W and -0.02 in Row2.W.
            var offset = ccmSettings.CustomOffset3 ?? Array.Empty<float>();
            var offsetEnabled = offset.Length == 3;
            
            // Rows + offset in .W (safe: WB values don't live in these lanes)
            parameters.CCM_Row0 = new Vector4(ccmMatrix[0],ccmMatrix[1],ccmMatrix[2],offsetEnabled ? offset[0] : 0f);
            parameters.CCM_Row1 = new Vector4(ccmMatrix[3],ccmMatrix[4],ccmMatrix[5],offsetEnabled ? offset[1] : 0f);
            parameters.CCM_Row2 = new Vector4(ccmMatrix[6],ccmMatrix[7],ccmMatrix[8],offsetEnabled ? offset[2] : 0f);
            
            parameters.CCM_UseOffset = offsetEnabled ? 1u : 0u;
            parameters.CCM_ClampMode = ccmSettings.ClampOutput ? 1u : 0u;
            parameters.CCM_Enable = 1;
        }
        else
        {
            parameters.CCM_Row0 = new Vector4(1,0,0, 0);
            parameters.CCM_Row1 = new Vector4(0,1,0, 0);
            parameters.CCM_Row2 = new Vector4(0,0,1, 0);
            parameters.CCM_UseOffset = 0;
            parameters.CCM_ClampMode = 1;
            parameters.CCM_Enable = 0;
        }
        
        // --- GAMMA / OOTF (Pass 3) ---
        if (gammaSettings != null)
        {
            // The enum is passed as its integer value, so its numbering has to match the shader's
            // switch.
            parameters.Gamma_TransferMode = (int)gammaSettings.TransferMode;
            parameters.Gamma_Value = (float)gammaSettings.Gamma;
            parameters.Gamma_Enable = 1;
        }
        else
        {
            parameters.Gamma_TransferMode = (int)GammaTransferMode.PowerLaw;
            parameters.Gamma_Value = 2.2f;
            parameters.Gamma_Enable = 0;
        }

        // --- SATURATION (Pass 4) ---
        if (saturationSettings != null)
        {
            parameters.Saturation = (float)saturationSettings.Saturation;
            parameters.Saturation_Enable = 1u;
        }
        else
        {
            parameters.Saturation = 1.0f;
            parameters.Saturation_Enable = 0u;
        }

        // --- TONE MAP (Pass 5 for HDR) ---
        if (toneSettings == null || toneSettings.Mode == VideoToneMapFilter.ToneMapMode.Off)
        {
            // Only the mode and enable flag are reset here; the other Tone_ fields keep whatever
            // the previous enabled call wrote.
            parameters.Tone_Mode = (int)VideoToneMapFilter.ToneMapMode.Off;
            parameters.Tone_Enable = 0u;
        }
        else
        {
            parameters.Tone_Mode = (int)toneSettings.Mode;
            parameters.Tone_Enable = 1u;

            parameters.Tone_Exposure = toneSettings.Exposure;
            parameters.Tone_WhitePoint = toneSettings.WhitePoint;
            parameters.Tone_K = toneSettings.K;

            parameters.Tone_LumaPreserve = toneSettings.LumaPreserve ? 1u : 0u;

            parameters.Tone_HighlightDesatStart = toneSettings.HighlightDesatStart;
            parameters.Tone_HighlightDesatStrength = toneSettings.HighlightDesatStrength;
            parameters.Tone_HighlightCompress = toneSettings.HighlightCompress;

            parameters.Tone_ShadowBoost = toneSettings.ShadowBoost;
            parameters.Tone_ShadowDesatStart = toneSettings.ShadowDesatStart;
            parameters.Tone_ShadowDesatStrength = toneSettings.ShadowDesatStrength;

            parameters.Tone_GlobalContrast = toneSettings.GlobalContrast;
            parameters.Tone_GlobalPivot = toneSettings.GlobalPivot;

            parameters.Tone_Luma = new Vector3(
                toneSettings.LumaCoeffs.X,
                toneSettings.LumaCoeffs.Y,
                toneSettings.LumaCoeffs.Z);
        }



        // The whole struct is assigned in one step, so the buffer never holds a half-updated set
        // of stages.
        Parameters.Value = parameters;
    }

    
    // Layout matches HLSL struct: ColorGradeParameters
    [StructLayout(LayoutKind.Sequential, Pack = 16)]
    internal record struct ColorGradeParameters
    {
        /// <summary>
        /// Each group of fields fills whole 16-byte rows, hand-padded to follow HLSL constant
        /// buffer packing; the struct totals 256 bytes, a multiple of 16 as constant buffers
        /// require.
        /// </summary>
        public uint InputIsLinear; 
        public float _PipelinePad0;
        public float _PipelinePad1;
        public float _PipelinePad2;

        // WB (4x float4 = 64 bytes)
        public Vector4 WB_MRow0;
        public Vector4 WB_MRow1;
        public Vector4 WB_MRow2;
        public float WB_Strength;
        public uint WB_Enable;
        /// <summary>
        /// Rounds the white balance block up to 64 bytes, so CCM_Row0 starts on a 16-byte boundary.
        /// </summary>
        public Vector2 _WB_Pad;

        // CCM (4x float4 = 64 bytes)
        public Vector4 CCM_Row0;
        public Vector4 CCM_Row1;
        public Vector4 CCM_Row2;
        public uint CCM_UseOffset;
        public uint CCM_ClampMode;
        public uint CCM_Enable;
        /// <summary>
        /// Rounds the colour matrix block to 64 bytes; only the W lanes of the three rows carry the
        /// offset.
        /// </summary>
        public float _CCM_Pad;

        // Gamma (3x4 + 4 bytes = 16 bytes)
        public int Gamma_TransferMode;
        public float Gamma_Value;
        public uint Gamma_Enable;
        public float _Gamma_Pad;

        // Sat (16 bytes)
        public float Saturation;
        public uint Saturation_Enable;
        public Vector2 _Sat_Pad;

        
        /// <summary>
        /// The tone block spans five 16-byte rows, starting at offset 176.
        /// </summary>
        public int Tone_Mode;
        public uint Tone_Enable;
        public float Tone_Exposure;
        public float Tone_WhitePoint;

        public float Tone_K;
        public uint Tone_LumaPreserve;
        public float Tone_HighlightDesatStart;
        public float Tone_HighlightDesatStrength;

        public float Tone_HighlightCompress;
        public float Tone_ShadowBoost;
        public float Tone_ShadowDesatStart;
        public float Tone_ShadowDesatStrength;

        public float Tone_GlobalContrast;
        public float Tone_GlobalPivot;
        /// <summary>
        /// HLSL will not let a float3 cross a 16-byte boundary; without this pad, Tone_Luma would
        /// sit at offset 232 in C# but at 240 on the GPU.
        /// </summary>
        public Vector2 _Tone_Pad;
        public Vector3 Tone_Luma;
        /// <summary>
        /// Fills the last row, so the struct ends at exactly 256 bytes.
        /// </summary>
        public float _Tone_Pad2;        
    }
}
