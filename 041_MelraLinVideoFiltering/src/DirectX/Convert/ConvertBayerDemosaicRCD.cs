/*
 * Demosaics a raw Bayer mosaic into RGBA through five chained pixel-shader passes drawn from one
 * embedded HLSL file. The constructor describes the raw input texture as the MHC converter does.
 * It builds one constant buffer and one point-sampling sampler, shared by every pass, and gives
 * each pass its own device reference. If a step fails, it releases whatever it had built.
 * SetInputOutput rejects sizes that differ from construction and allocates three float
 * intermediates on first use. It then wires the passes: the first two read the raw texture, green
 * reads both of their results, and the final pass combines everything into the destination.
 */
using System;
using System.Collections.Generic;
using MelraLin.MotionCatalyst.DomainModel.Video;
using SharpDX;
using SharpDX.Direct3D11;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.Filtering.DirectX.Extensions;
using MelraLin.Utils.Extensions;
using TelnoRen.Utilities.Ref;
using Format = SharpDX.DXGI.Format;
using SampleDescription = SharpDX.DXGI.SampleDescription;
using Vector2 = SharpDX.Vector2;

namespace MelraLin.Video.Filtering.DirectX.Convert;

public sealed class ConvertBayerDemosaicRCD : IEffectSimple, IConvert
{
    /// <summary>
    /// Sets the length of the device-share array and the capacity of the built list, and should
    /// equal the number of passes constructed below.
    /// </summary>
    private const int PassCount = 5;

    /// <summary>
    /// Dispose releases this reference last, so the converter owns the device reference it is
    /// given.
    /// </summary>
    private readonly Ref<Device> _device;
    private readonly ImageMediaType _inputMediaType;
    private readonly ShaderConstantBuffer<SourceInfo> _sourceInfo;
    private readonly SamplerState _samplerState;

    private readonly RcdVhDirPass _passVhDir;
    private readonly RcdLpfPass _passLpf;
    private readonly RcdGreenPass _passGreen;
    private readonly RcdPqDirPass _passPqDir;
    private readonly RcdFinalPass _passFinal;

    /// <summary>
    /// These stay null until the first SetInputOutput allocates them.
    /// </summary>
    private EffectTexture? _texVhDir;
    private EffectTexture? _texLpf;
    private EffectTexture? _texGreen;

    private bool _isDisposed;
    private ImageFormat _outputFormat = new(ImagePixelFormatEnum.RGBA_U8, ColorRange.Full, ColorSpace.Srgb);

    public ConvertBayerDemosaicRCD(
        Ref<Device> device,
        ImageMediaType inputMediaType,
        IShaderCompiler shaderCompiler)
    {
        ArgumentNullException.ThrowIfNull(inputMediaType);
        ArgumentNullException.ThrowIfNull(shaderCompiler);

        _device = device;
        _inputMediaType = inputMediaType;

        var is16Bit = inputMediaType.ImageFormat.PixelFormat.GetBayerBitsPerPixel() > 8;
        var bayerFormat = is16Bit ? Format.R16_UNorm : Format.R8_UNorm;

        device.Value.AssertSupportsFormat(bayerFormat,
            FormatSupport.Texture2D, FormatSupport.ShaderSample);

        var decodedRawDescription = CreateDescription(
            bayerFormat,
            inputMediaType.Size.Width,
            inputMediaType.Size.Height);
        InputTextureConfig = [decodedRawDescription];

        var firstRed = BayerPatternHelper.CalculateFirstRed(inputMediaType.ImageFormat.PixelFormat);
        var clStepFirstRed = new Vector2(firstRed.X, firstRed.Y);
        var clStepBitDepthScale = inputMediaType.ImageFormat.PixelFormat.GetBitDepthNormalizationScale();

        // Each pass gets its own Share of the device, all taken before any resource is created.
        var shares = new Ref<Device>[PassCount];

        // Records the passes built so far. Its count tells ReleasePartialConstruction which shares
        // were handed to a pass and which were not.
        var built = new List<IDisposable>(PassCount);
        try
        {
            for (var i = 0; i < shares.Length; i++)
                shares[i] = device.Share();

            // --- shared state ---
            _sourceInfo = new ShaderConstantBuffer<SourceInfo>(
                device.Value,
                new SourceInfo
                {
                    Size = new Vector2(decodedRawDescription.Width, decodedRawDescription.Height),
                    SizeInv = new Vector2(1.0f / decodedRawDescription.Width,
                        1.0f / decodedRawDescription.Height),
                    FirstRed = clStepFirstRed,
                    BitDepthScale = clStepBitDepthScale,
                });

            // Point filtering with clamp addressing, so each tap reads exactly one texel and taps
            // past an edge repeat the border texel.
            _samplerState = new SamplerState(device.Value, new SamplerStateDescription
            {
                Filter = Filter.MinMagMipPoint,
                AddressU = TextureAddressMode.Clamp,
                AddressV = TextureAddressMode.Clamp,
                AddressW = TextureAddressMode.Clamp,
                ComparisonFunction = Comparison.Never,
                MinimumLod = 0,
                MaximumLod = float.MaxValue,
            });

            // One array holding the single constant buffer is passed to every pass.
            IShaderBuffer[] constantBuffers = [_sourceInfo];

            _passVhDir = new RcdVhDirPass(shares[0], shaderCompiler,
                constantBuffers, _samplerState);
            built.Add(_passVhDir);
            _passLpf = new RcdLpfPass(shares[1], shaderCompiler, constantBuffers, _samplerState);
            built.Add(_passLpf);
            _passGreen = new RcdGreenPass(shares[2], shaderCompiler, constantBuffers, _samplerState);
            built.Add(_passGreen);
            _passPqDir = new RcdPqDirPass(shares[3], shaderCompiler, constantBuffers, _samplerState);
            built.Add(_passPqDir);
            _passFinal = new RcdFinalPass(shares[4], shaderCompiler, constantBuffers, _samplerState);
            built.Add(_passFinal);
        }
        catch
        {
            // Cleans up whatever was created before the failure, then rethrows the original
            // exception. The sampler and buffer may still be null here.
            ReleasePartialConstruction(shares, built,
                _samplerState, _sourceInfo);
            throw;
        }
    }

    /// <summary>
    /// Releases refs never transferred to a pass, disposes built passes newest-first, then the shared CBs/sampler.
    /// </summary>
    internal static void ReleasePartialConstruction(
        Ref<Device>[] passShares,
        System.Collections.Generic.List<IDisposable> built,
        SharpDX.Direct3D11.SamplerState samplerState,
        IDisposable? sourceInfo)
    {
        // For example, if the green pass throws, built.Count is 2. Shares 2, 3 and 4 are released
        // here, and shares 0 and 1 go with the two built passes. Entries without a value are
        // skipped.
        for (var i = built.Count; i < passShares.Length; i++)
            if (passShares[i].HasValue)
                passShares[i].Dispose();

        // Disposes in reverse order of construction.
        for (var i = built.Count - 1; i >= 0; i--)
            built[i].Dispose();

        // Both are null-conditional because construction may have failed before they were
        // assigned.
        samplerState?.Dispose();
        sourceInfo?.Dispose();
    }

    public Size GetOutputSize(Size inputSize) => inputSize;

    public ImageFormat InputFormat => _inputMediaType.ImageFormat;
    public ImageFormat OutputFormat => _outputFormat;

    /// <summary>
    /// Lists the passes in execution order and builds a new array on every access.
    /// </summary>
    public IEffectPass[] Passes => [_passVhDir, _passLpf, _passGreen, _passPqDir, _passFinal];

    public Texture2DDescription[] InputTextureConfig { get; }

    public (ShaderResourceViewDescription, int)[]? InputResourceViewConfig => null;

    public InputResourceDescriptor[]? InputResourceConfig => null;

    public InputResourceViewConfig[]? InputResourceViewConfigs => null;

    public void SetInputOutput(IEffectTexture srcTexture, IEffectTexture dstTexture)
    {
        ArgumentNullException.ThrowIfNull(srcTexture);
        ArgumentNullException.ThrowIfNull(dstTexture);

        var pixelFormat = dstTexture.Texture.Description.Format == Format.R16G16B16A16_Float
            ? ImagePixelFormatEnum.RGBA_U16
            : ImagePixelFormatEnum.RGBA_U8;
        _outputFormat = new ImageFormat(pixelFormat, ColorRange.Full, ColorSpace.Srgb);

        // The size comes from the source texture and must match the size the constant buffer and
        // intermediates were built for.
        var size = srcTexture.Texture.Description;
        var outputSize = new Size(size.Width, size.Height);

        if (!outputSize.Equals(_inputMediaType.Size))
        {
            // Intermediates are allocated at first SetInputOutput. Resize would leave them stale
            // and corrupt output silently. Rebuild the converter instead.
            throw new InvalidOperationException(
                    "RCD demosaic dimensions are frozen at construction " +
                    "(intermediate textures and SourceInfo are sized once); in-place resize would " +
                    "silently corrupt output. Reconstruct the converter for the new input size.")
                .AddData(outputSize, "size")
                .AddData(_inputMediaType.Size, "constructionSize");
        }

        // Only the first call allocates; later calls reuse the same intermediates.
        AllocateIntermediates(size.Width, size.Height);

        // The VH-dir and LPF passes read only the raw texture, each writing its own intermediate.
        _passVhDir.SetInputOutput(srcTexture, _texVhDir!, outputSize);
        _passLpf.SetInputOutput(srcTexture, _texLpf!, outputSize);
        // Green interpolation reads the raw data together with both earlier intermediates.
        _passGreen.SetInputOutput(srcTexture, _texVhDir!, _texLpf!, _texGreen!, outputSize);
        // The PQ-dir pass is given the raw texture and the LPF intermediate.
        _passPqDir.SetInputOutput(srcTexture, _texLpf!, outputSize);
        // The final pass reads the raw texture and all three intermediates and renders into the
        // caller's destination.
        _passFinal.SetInputOutput(srcTexture, _texGreen!, _texVhDir!, _texLpf!, dstTexture, outputSize);
    }

    private void AllocateIntermediates(int width, int height)
    {
        // All three textures are created together, so checking one shows whether they exist.
        if (_texVhDir != null) return;

        // Single-channel 32-bit float targets that can be both rendered to and sampled. Unlike the
        // raw input description, they use no Shared option flag.
        var inter = new Texture2DDescription
        {
            Width = width,
            Height = height,
            MipLevels = 1,
            ArraySize = 1,
            Format = Format.R32_Float,
            SampleDescription = new SampleDescription(1, 0),
            Usage = ResourceUsage.Default,
            BindFlags = BindFlags.RenderTarget | BindFlags.ShaderResource,
            CpuAccessFlags = CpuAccessFlags.None,
            OptionFlags = ResourceOptionFlags.None,
        };

        // Each intermediate takes its own device share.
        _texVhDir = new EffectTexture(_device.Share(), inter, createRenderTarget: true);
        _texLpf = new EffectTexture(_device.Share(), inter, createRenderTarget: true);
        _texGreen = new EffectTexture(_device.Share(), inter, createRenderTarget: true);
    }

    private static Texture2DDescription CreateDescription(
        Format format,
        int width,
        int height,
        BindFlags bindFlags = BindFlags.ShaderResource)
    {
        return new Texture2DDescription
        {
            Width = width,
            Height = height,
            MipLevels = 1,
            ArraySize = 1,
            Format = format,
            SampleDescription = new SampleDescription(1, 0),
            Usage = ResourceUsage.Default,
            BindFlags = bindFlags,
            CpuAccessFlags = CpuAccessFlags.None,
            OptionFlags = ResourceOptionFlags.Shared
        };
    }

    [System.Runtime.InteropServices.StructLayout(
        System.Runtime.InteropServices.LayoutKind.Sequential,
        Size = 64)]
    public struct SourceInfo : IEquatable<SourceInfo>
    {
        public Vector2 Size;
        public Vector2 SizeInv;
        public Vector2 FirstRed;
        public float BitDepthScale;
        public float Padding;

        public bool Equals(SourceInfo other)
        {
            return Size.Equals(other.Size) && SizeInv.Equals(other.SizeInv) &&
                   FirstRed.Equals(other.FirstRed) && BitDepthScale.Equals(other.BitDepthScale);
        }

        public override bool Equals(object? obj)
        {
            return obj is SourceInfo other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Size, SizeInv, FirstRed, BitDepthScale);
        }
    }

    /// <summary>
    /// Releases the intermediates first, then the passes in reverse order, then the shared sampler
    /// and constant buffer that the passes used.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _texVhDir?.Dispose();
            _texLpf?.Dispose();
            _texGreen?.Dispose();
            _passFinal.Dispose();
            _passPqDir.Dispose();
            _passGreen.Dispose();
            _passLpf.Dispose();
            _passVhDir.Dispose();
            _samplerState.Dispose();
            _sourceInfo.Dispose();
        }
        finally
        {
            // The device reference is released in finally, so it is released even if an earlier
            // disposal throws.
            _device.Dispose();
            _isDisposed = true;
        }
    }
}

// --- Pass 1: VH-DIR ---

internal sealed class RcdVhDirPass : EffectSinglePassDxShader, IEffectPassDxShaderWithInputResources
{
    /// <summary>
    /// Uses the same HLSL file as the other passes, with entry point PS_VH_DIR.
    /// </summary>
    private const string ShaderName = "DirectX.Convert.ConvertBayerDemosaicRCD.hlsl";

    private ShaderResourceView[]? _srvs;
    private RenderTargetView[]? _rtv;
    private VertexSystemFullScreenPosUv? _vs;

    /// <summary>
    /// Both formats are fixed at RGBA_U8 sRGB, and SetInputOutput does not change them.
    /// </summary>
    public override ImageFormat InputFormat { get; } = new(ImagePixelFormatEnum.RGBA_U8, ColorRange.Full, ColorSpace.Srgb);
    public override ImageFormat OutputFormat { get; } = new(ImagePixelFormatEnum.RGBA_U8, ColorRange.Full, ColorSpace.Srgb);

    public RcdVhDirPass(
        Ref<Device> device,
        IShaderCompiler compiler,
        IShaderBuffer[] constantBuffers,
        SamplerState sampler)
        : base(
            device,
            compiler,
            pixelShaderSource: new PixelShaderSourceEmbeddedResource(ShaderName, "PS_VH_DIR"),
            vertexShaderSource: new VertexShaderSourceEmbeddedResource(ShaderName, "VS"),
            computeShaderSource: null)
    {
        // The constant buffers and sampler are shared with the other passes, and the converter
        // disposes them in its own Dispose.
        PixelShaderConstantBuffers = constantBuffers;
        VertexShaderConstantBuffers = constantBuffers;
        SamplerState = sampler;
    }

    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }
    public override IShaderBuffer[] VertexShaderConstantBuffers { get; }
    public override ShaderResourceView[]? PixelShaderResources => _srvs;
    public override RenderTargetView[]? RenderTargets => _rtv;
    public override IVertexSystem? VertexSystem => _vs;
    public override ShaderResourceView[]? VertexShaderResources => null;
    public override SamplerState SamplerState { get; protected set; }

    public void SetInputOutput(IEffectTexture raw, IEffectTexture dst, Size size)
    {
        // The vertex system is created on the first call at that size and kept afterwards. The
        // converter rejects size changes before calling this.
        _vs ??= new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes, size);
        _srvs = [raw.ShaderResource];
        _rtv = [dst.RenderTarget];
        Output = dst;
    }

    /// <summary>
    /// Releases the vertex system this pass created, then the base pass resources.
    /// </summary>
    public override void Dispose()
    {
        _vs?.Dispose();
        base.Dispose();
    }
}
