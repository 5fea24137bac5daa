/*
 * Demosaics a single-channel Bayer frame on the GPU into a BGRX image through ten full-screen
 * pixel-shader passes, which share one constant buffer and one point sampler. The constructor
 * fixes the input format, the frame size and the Bayer phase, and builds every pass.
 * SetInputOutput must then be called before drawing: it checks the source size, creates the six
 * intermediate textures once, and wires each pass's inputs and outputs. Passes lists the stages in
 * the order they must run, and that order matters because later stages write into textures that
 * earlier stages have already read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.Filtering.DirectX.Extensions;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using TelnoRen.Utilities.Ref;
using Device = SharpDX.Direct3D11.Device;
using Vector2 = SharpDX.Vector2;
using F = MelraLin.MotionCatalyst.DomainModel.Video.ColorRange;
using S = MelraLin.MotionCatalyst.DomainModel.Video.ColorSpace;

namespace MelraLin.Video.Filtering.DirectX.Convert;

/// <summary>
/// Bayer demosaic combining RCD and VNG4 interpolation, blended into a
/// single output. Runs ten passes in order:
///   1. VhDir
///   2. Lpf
///   3. Green
///   4. PqDir
///   5. Final (RCD output)
///   6. Vng4 (VNG output)
///   7. ChromaMedian
///   8. Scharr
///   9. BlurH
///  10. Blend
/// </summary>
public sealed class ConvertBayerDemosaicRCDVNG : IEffectSimple, IConvert
{
    /// <summary>
    /// Number of stages; it also sizes the per-pass device array and the pass list used for
    /// cleanup.
    /// </summary>
    private const int PassCount = 10;

    private readonly Ref<Device> _device;
    private readonly ImageMediaType _inputMediaType;
    /// <summary>
    /// One constant buffer holds the frame size, inverse size, first red site and bit-depth scale,
    /// and is bound to the vertex and pixel shaders of every pass.
    /// </summary>
    private readonly ShaderConstantBuffer<SourceInfo> _sourceInfo;
    /// <summary>
    /// One sampler is shared by all passes and disposed here, after the passes.
    /// </summary>
    private readonly SamplerState _samplerState;

    private readonly RcdVhDirPass _passVhDir;
    private readonly RcdLpfPass _passLpf;
    private readonly RcdGreenPass _passGreen;
    private readonly RcdPqDirPass _passPqDir;
    private readonly RcdFinalPass _passFinal;
    private readonly RcdVngVng4Pass _passVng4;
    private readonly RcdVngChromaMedianPass _passChromaMedian;
    private readonly RcdVngScharrPass _passScharr;
    private readonly RcdVngBlurHPass _passBlurH;
    private readonly RcdVngBlendPass _passBlend;

    /// <summary>
    /// Intermediate render targets stay null until the first SetInputOutput allocates them, and
    /// _texVhDir serves as the allocated-yet check.
    /// </summary>
    private EffectTexture? _texVhDir;
    private EffectTexture? _texLpf;
    private EffectTexture? _texGreen;
    private EffectTexture? _texRcdOut;
    private EffectTexture? _texVngOut;
    private EffectTexture? _texVngSmooth;

    private bool _isDisposed;

    public ConvertBayerDemosaicRCDVNG(Ref<Device> device, ImageMediaType inputMediaType, IShaderCompiler shaderCompiler)
    {
        ArgumentNullException.ThrowIfNull(inputMediaType);
        ArgumentNullException.ThrowIfNull(shaderCompiler);

        _device = device;
        _inputMediaType = inputMediaType;

        var bits = inputMediaType.ImageFormat.PixelFormat.GetBayerBitsPerPixel();
        // Bayer data deeper than 8 bits goes into a 16-bit normalized texture, so 12-bit data uses
        // R16_UNorm and 8-bit data uses R8_UNorm.
        var inputFormat = bits > 8 ? Format.R16_UNorm : Format.R8_UNorm;

        // Construction fails early if the device cannot create and sample that format.
        device.Value.AssertSupportsFormat(inputFormat, FormatSupport.Texture2D, FormatSupport.ShaderSample);

        var src = CreateDescription(inputFormat, inputMediaType.Size.Width, inputMediaType.Size.Height);

        // Only one input texture is described, the raw mosaic, carrying the Shared option flag
        // from CreateDescription.
        InputTextureConfig = new[] { src };

        // Computed from the pixel format and stored as FirstRed in the constant buffer.
        var firstRed = BayerPatternHelper.CalculateFirstRed(inputMediaType.ImageFormat.PixelFormat);
        var firstRedVec = new Vector2(firstRed.X, firstRed.Y);
        var bitDepth = inputMediaType.ImageFormat.PixelFormat.GetBitDepthNormalizationScale();

        // Each pass gets its own reference from device.Share(); the array and the list let the
        // catch block release whatever was made before a failure.
        var passDevices = new Ref<Device>[PassCount];
        var passes = new List<IDisposable>(PassCount);
        try
        {
            for (var i = 0; i < passDevices.Length; i++)
            {
                passDevices[i] = device.Share();
            }

            // SizeInv holds reciprocals, so 1920x1080 gives (1/1920, 1/1080), which is one texel
            // in UV space.
            _sourceInfo = new ShaderConstantBuffer<SourceInfo>(device.Value, new SourceInfo
            {
                Size = new Vector2(src.Width, src.Height),
                SizeInv = new Vector2(1.0f / src.Width, 1.0f / src.Height),
                FirstRed = firstRedVec,
                BitDepthScale = bitDepth
            });

            // Point filtering returns single texels with no blending between neighbours, and clamp
            // addressing repeats the border texel for lookups past the edge.
            _samplerState = new SamplerState(device.Value, new SamplerStateDescription
            {
                Filter = Filter.MinMagMipPoint,
                AddressU = TextureAddressMode.Clamp,
                AddressV = TextureAddressMode.Clamp,
                AddressW = TextureAddressMode.Clamp,
                ComparisonFunction = Comparison.Never,
                MinimumLod = 0.0f,
                MaximumLod = float.MaxValue
            });

            // The same one-element array is handed to every pass.
            IShaderBuffer[] srcCbufs = { _sourceInfo };

            _passVhDir = new RcdVhDirPass(passDevices[0], shaderCompiler, srcCbufs, _samplerState);
            passes.Add(_passVhDir);
            _passLpf = new RcdLpfPass(passDevices[1], shaderCompiler, srcCbufs, _samplerState);
            passes.Add(_passLpf);
            _passGreen = new RcdGreenPass(passDevices[2], shaderCompiler, srcCbufs, _samplerState);
            passes.Add(_passGreen);
            _passPqDir = new RcdPqDirPass(passDevices[3], shaderCompiler, srcCbufs, _samplerState);
            passes.Add(_passPqDir);
            _passFinal = new RcdFinalPass(passDevices[4], shaderCompiler, srcCbufs, _samplerState);
            passes.Add(_passFinal);
            _passVng4 = new RcdVngVng4Pass(passDevices[5], shaderCompiler, srcCbufs, _samplerState);
            passes.Add(_passVng4);
            _passChromaMedian = new RcdVngChromaMedianPass(passDevices[6], shaderCompiler, srcCbufs, _samplerState);
            passes.Add(_passChromaMedian);
            _passScharr = new RcdVngScharrPass(passDevices[7], shaderCompiler, srcCbufs, _samplerState);
            passes.Add(_passScharr);
            _passBlurH = new RcdVngBlurHPass(passDevices[8], shaderCompiler, srcCbufs, _samplerState);
            passes.Add(_passBlurH);
            _passBlend = new RcdVngBlendPass(passDevices[9], shaderCompiler, srcCbufs, _samplerState);
            passes.Add(_passBlend);
        }
        catch
        {
            // The per-pass devices, the passes built so far, and the sampler and buffer (either
            // may still be null) go to the shared RCD cleanup helper before the exception is
            // rethrown.
            ConvertBayerDemosaicRCD.ReleasePartialConstruction(passDevices, passes, _samplerState, _sourceInfo);
            throw;
        }
    }

    public Size GetOutputSize(Size inputSize) => inputSize;

    public ImageFormat InputFormat => _inputMediaType.ImageFormat;

    /// <summary>
    /// Starts as 8-bit full-range BT.709 BGRX; SetInputOutput may switch it to Bgrx64.
    /// </summary>
    private ImageFormat _outputFormat = new(ImagePixelFormatEnum.Bgrx32, F.Full, global::MelraLin.MotionCatalyst.DomainModel.Video.ColorSpace.Bt709);
    public ImageFormat OutputFormat => _outputFormat;

    /// <summary>
    /// Returns a new array on each call, listing the passes in the order that SetInputOutput wires
    /// them.
    /// </summary>
    public IEffectPass[] Passes => new IEffectPass[]
    {
        _passVhDir, _passLpf, _passGreen, _passPqDir, _passFinal,
        _passVng4, _passChromaMedian, _passScharr, _passBlurH, _passBlend,
    };

    public Texture2DDescription[] InputTextureConfig { get; }
    public (ShaderResourceViewDescription, int)[]? InputResourceViewConfig => null;
    public InputResourceDescriptor[]? InputResourceConfig => null;
    public InputResourceViewConfig[]? InputResourceViewConfigs => null;

    public void SetInputOutput(IEffectTexture srcTexture, IEffectTexture dstTexture)
    {
        ArgumentNullException.ThrowIfNull(srcTexture);
        ArgumentNullException.ThrowIfNull(dstTexture);

        // A half-float RGBA destination is reported as Bgrx64 and anything else as Bgrx32, so
        // OutputFormat reflects the destination only after this call.
        var outPixelFormat = dstTexture.Texture.Description.Format == Format.R16G16B16A16_Float ? ImagePixelFormatEnum.Bgrx64 : ImagePixelFormatEnum.Bgrx32;
        _outputFormat = new ImageFormat(outPixelFormat, F.Full, global::MelraLin.MotionCatalyst.DomainModel.Video.ColorSpace.Bt709);

        // Validate input texture size at the boundary. Intermediate
        // textures (_texVhDir, _texLpf, ...) and SourceInfo (Size, SizeInv)
        // are allocated once at first SetInputOutput; resizing in place
        // would silently corrupt output because later passes would sample
        // intermediates at the wrong dimensions. Reconstruct the converter
        // to handle a new size. Surface as a loud exception so callers
        // can fault instead of producing a quietly corrupt frame for the
        // rest of the run.
        var rawDesc = srcTexture.Texture.Description;
        var size = new Size(rawDesc.Width, rawDesc.Height);
        var mediaSize = _inputMediaType.Size;
        if (!size.Equals(mediaSize))
        {
            throw new InvalidOperationException(
                "RCDVNG demosaic dimensions are frozen at construction (intermediate textures and SourceInfo " +
                "are sized once); in-place resize would silently corrupt output. Reconstruct the converter for " +
                "the new input size.")
                .AddData(size, "size")
                .AddData(mediaSize, "constructionSize");
        }

        // Runs on every call but allocates only the first time.
        AllocateIntermediates(rawDesc.Width, rawDesc.Height);

        _passVhDir.SetInputOutput(srcTexture, _texVhDir!, size);
        _passLpf.SetInputOutput(srcTexture, _texLpf!, size);
        // Green is given the direction and low-pass textures, so VhDir and Lpf must run before it.
        _passGreen.SetInputOutput(srcTexture, _texVhDir!, _texLpf!, _texGreen!, size);
        _passPqDir.SetInputOutput(srcTexture, _texLpf!, size);
        // Final reads the green, direction and low-pass textures and writes the RCD colour result.
        _passFinal.SetInputOutput(srcTexture, _texGreen!, _texVhDir!, _texLpf!, _texRcdOut!, size);
        _passVng4.SetInputOutput(srcTexture, _texVngOut!, size);
        _passChromaMedian.SetInputOutput(_texVngOut!, _texVngSmooth!, size);
        // Scharr reads the RCD result and writes into _texGreen, overwriting it after Green and
        // Final have used it, so this pass must stay after Final.
        _passScharr.SetInputOutput(_texRcdOut!, _texGreen!, size);
        // BlurH is wired to _texGreen, which by now holds the Scharr result, and to _texVhDir,
        // which Blend then reads.
        _passBlurH.SetInputOutput(_texGreen!, _texVhDir!, size);
        // Blend is the only pass wired to the caller's destination texture.
        _passBlend.SetInputOutput(_texRcdOut!, _texVngSmooth!, _texVhDir!, dstTexture, size);
    }

    private void AllocateIntermediates(int width, int height)
    {
        // Later calls reuse the existing textures, which works only because the size check above
        // keeps the dimensions fixed.
        if (_texVhDir is not null) return;

        // Single-channel 32-bit float targets for the direction, low-pass and green planes.
        var r32 = new Texture2DDescription
        {
            Width = width, Height = height,
            MipLevels = 1, ArraySize = 1,
            Format = Format.R32_Float,
            SampleDescription = new SampleDescription(1, 0),
            Usage = ResourceUsage.Default,
            BindFlags = BindFlags.ShaderResource | BindFlags.RenderTarget,
            CpuAccessFlags = CpuAccessFlags.None,
            OptionFlags = ResourceOptionFlags.None,
        };

        // Four-channel half-float targets for the RCD output, the VNG output and the smoothed VNG
        // output.
        var rgba16 = new Texture2DDescription
        {
            Width = width, Height = height,
            MipLevels = 1, ArraySize = 1,
            Format = Format.R16G16B16A16_Float,
            SampleDescription = new SampleDescription(1, 0),
            Usage = ResourceUsage.Default,
            BindFlags = BindFlags.ShaderResource | BindFlags.RenderTarget,
            CpuAccessFlags = CpuAccessFlags.None,
            OptionFlags = ResourceOptionFlags.None,
        };

        const bool ownTex = true;
        // Each EffectTexture gets its own reference from _device.Share().
        _texVhDir = new EffectTexture(_device.Share(), r32, ownTex);
        _texLpf = new EffectTexture(_device.Share(), r32, ownTex);
        _texGreen = new EffectTexture(_device.Share(), r32, ownTex);
        _texRcdOut = new EffectTexture(_device.Share(), rgba16, ownTex);
        _texVngOut = new EffectTexture(_device.Share(), rgba16, ownTex);
        _texVngSmooth = new EffectTexture(_device.Share(), rgba16, ownTex);
    }

    /// <summary>
    /// Used only for the input description; the default bind flag allows shader reads only, and
    /// OptionFlags.Shared marks the texture as shareable between devices.
    /// </summary>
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
            OptionFlags = ResourceOptionFlags.Shared,
        };
    }

    /// <summary>
    /// Seven floats (28 bytes) are padded to 64 bytes, a multiple of 16 as Direct3D constant
    /// buffers require, and the field order must match the shader's cbuffer layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 64)]
    public struct SourceInfo : IEquatable<SourceInfo>
    {
        public Vector2 Size;
        public Vector2 SizeInv;
        public Vector2 FirstRed;
        public float BitDepthScale;
        public float Padding;

        /// <summary>
        /// Equality and the hash leave out Padding.
        /// </summary>
        public bool Equals(SourceInfo other) =>
            Size.Equals(other.Size) && SizeInv.Equals(other.SizeInv) && FirstRed.Equals(other.FirstRed) && BitDepthScale.Equals(other.BitDepthScale);

        public override bool Equals(object? obj) => obj is SourceInfo other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Size, SizeInv, FirstRed, BitDepthScale);
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            // Textures are released first, then the passes in reverse order of creation, then the
            // sampler and constant buffer the passes were built with.
            _texVhDir?.Dispose();
            _texLpf?.Dispose();
            _texGreen?.Dispose();
            _texRcdOut?.Dispose();
            _texVngOut?.Dispose();
            _texVngSmooth?.Dispose();
            _passBlend.Dispose();
            _passBlurH.Dispose();
            _passScharr.Dispose();
            _passChromaMedian.Dispose();
            _passVng4.Dispose();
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
            // Runs even if a Dispose above throws, so the device reference is released and the
            // object is marked disposed, although anything after the throwing call is left
            // undisposed.
            _device.Dispose();
            _isDisposed = true;
        }
    }
}
