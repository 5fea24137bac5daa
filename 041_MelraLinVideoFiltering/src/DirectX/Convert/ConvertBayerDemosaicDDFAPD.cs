/*
 * Converts a single-channel Bayer mosaic frame into a full-color RGBA image in one full-screen
 * shader pass, using point-sampled raw texels. The constructor picks an 8- or 16-bit
 * single-channel input format from the Bayer bit depth and checks device support. It then fills
 * one constant buffer, shared by the vertex and pixel stages, with size, reciprocal size, a Bayer
 * mode code, fixed tuning constants and a bit-depth scale. SetInputOutput has to be called before
 * each use with new textures: it binds source and destination, sets the reported output format,
 * and rebuilds the quad only when the size changes. Dispose frees the quad, sampler and buffer
 * before base cleanup.
 */
using System;
using System.Runtime.InteropServices;
using MelraLin.Utils.Types;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.Filtering.DirectX.Extensions;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using TelnoRen.Utilities.Ref;
using Device = SharpDX.Direct3D11.Device;
using Vector2 = SharpDX.Vector2;

namespace MelraLin.Video.Filtering.DirectX.Convert;

public sealed class ConvertBayerDemosaicDDFAPD : EffectSinglePassDxShader, IConvert
{
    /// <summary>
    /// One embedded HLSL resource supplies both shader stages, through the "PS" and "VS" entry
    /// points.
    /// </summary>
    private const string ResourceName = "DirectX.Convert.ConvertBayerDemosaicDDFAPD.hlsl";

    private readonly ImageMediaType _inputMediaType;
    private readonly ShaderConstantBuffer<DdfapdInfo> _ddfapdInfo;
    
    /// <summary>
    /// Point filtering returns exact raw mosaic samples with no blending between neighbours. Clamp
    /// addressing repeats the edge sample for reads beyond the border.
    /// </summary>
    private readonly SamplerStateDescription _samplerStateDescription = new()
    {
        Filter         = Filter.MinMagMipPoint,
        AddressU       = TextureAddressMode.Clamp,
        AddressV       = TextureAddressMode.Clamp,
        AddressW       = TextureAddressMode.Clamp,
        ComparisonFunction = Comparison.Never,
        MinimumLod     = 0,
        MaximumLod     = float.MaxValue
    };

    /// <summary>
    /// These stay null until SetInputOutput assigns them.
    /// </summary>
    private RenderTargetView[]? _renderTargets;
    private VertexSystemFullScreenPosUv? _vertexSystem;
    private ShaderResourceView[]? _pixelShaderResources;
    /// <summary>
    /// Stays R8G8B8A8_Unorm until a destination texture sets it.
    /// </summary>
    private ImageFormat _outputFormat = new(ImagePixelFormatEnum.R8G8B8A8_Unorm, ColorRange.Full, ColorSpace.Bt709);

    private bool _isDisposed;
    
    /// <summary>
    /// The fields take 60 bytes: 8 for Size, 8 for SizeInv, 8 for the mode and its pad, 16 for the
    /// four tuning floats, 16 for _PadWB0 and 4 for BitDepthScale. Size = 64 rounds this up to a
    /// 16-byte multiple.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 64)]
    public struct DdfapdInfo : IEquatable<DdfapdInfo>
    {
        public Vector2 Size;
        public Vector2 SizeInv;

        public uint   BayerMode;
        public uint   _Pad0;

        public float SoftBlend;
        public float Eps;
        public float Refine;
        public float ClampOut;

        public Vector4 _PadWB0;
        public float BitDepthScale;
        
        /// <summary>
        /// Both padding fields, _Pad0 and _PadWB0, are left out of equality and hashing.
        /// </summary>
        public bool Equals(DdfapdInfo other) =>
            Size.Equals(other.Size) &&
            SizeInv.Equals(other.SizeInv) &&
            BayerMode == other.BayerMode &&
            SoftBlend.Equals(other.SoftBlend) &&
            Eps.Equals(other.Eps) &&
            Refine.Equals(other.Refine) &&
            ClampOut.Equals(other.ClampOut) &&
            BitDepthScale.Equals(other.BitDepthScale);

        public override bool Equals(object? obj) => obj is DdfapdInfo other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Size, SizeInv, BayerMode, SoftBlend, Eps, Refine, ClampOut, BitDepthScale);
    }
    
    public ConvertBayerDemosaicDDFAPD(Ref<Device> device, ImageMediaType inputMediaType, IShaderCompiler shaderCompiler)
        : base(device, shaderCompiler, new ShaderSourceEmbeddedResource(ResourceName, "PS"), new ShaderSourceEmbeddedResource(ResourceName, "VS"), null)
    {
        ArgumentNullException.ThrowIfNull(inputMediaType, nameof(inputMediaType));
        _inputMediaType = inputMediaType;
        
        // For example, a 12-bit mosaic gets R16_UNorm, while an 8-bit one gets R8_UNorm.
        var rawFormat = inputMediaType.ImageFormat.PixelFormat.GetBayerBitsPerPixel() > 8 ? Format.R16_UNorm : Format.R8_UNorm;
        
        // The device must be able to create and sample a 2D texture in the chosen format before
        // any resource here is made.
        device.Value.AssertSupportsFormat(rawFormat, FormatSupport.Texture2D, FormatSupport.ShaderSample);
        
        var textureConfig = CreateDescription(rawFormat, inputMediaType.Size.Width, inputMediaType.Size.Height);
        InputTextureConfig = [textureConfig];

        // The mode code comes from the pixel format's Bayer pattern and is passed to the shader
        // unchanged.
        var bayerMode = BayerPatternHelper.GetBayerMode(inputMediaType.ImageFormat.PixelFormat);

        // The tuning values are constants in this initializer, and the buffer is never rewritten
        // afterwards, so changing them means editing these lines. Eps is 1/255, about 0.00392.
        var info = new DdfapdInfo
        {
            Size          = new(textureConfig.Width, textureConfig.Height),
            SizeInv       = new(1f / textureConfig.Width, 1f / textureConfig.Height),
            BayerMode     = bayerMode,
            _Pad0         = 0,
            SoftBlend     = 1f,
            Eps           = (1.0f/255.0f),
            Refine        = 0.25f,
            ClampOut      = 1f,
            _PadWB0       = new(0f),
            BitDepthScale = inputMediaType.ImageFormat.PixelFormat.GetBitDepthNormalizationScale()
        };
        
        // Created with default usage and no CPU access, so the values are set only here.
        _ddfapdInfo = new(device.Value, info, ResourceUsage.Default, CpuAccessFlags.None, ResourceOptionFlags.None);
        
        // One array feeds both stages, so both read the same buffer.
        IShaderBuffer[] constantBuffers = [_ddfapdInfo];
        var pixelShaderBuffers = constantBuffers;

        VertexShaderConstantBuffers = constantBuffers;
        PixelShaderConstantBuffers  = pixelShaderBuffers;
        
        SamplerState = new(device.Value, _samplerStateDescription);
    }
    
    /// <summary>
    /// Output has the same dimensions as the input.
    /// </summary>
    public Size GetOutputSize(Size inputSize) => inputSize;

    public override ImageFormat InputFormat => _inputMediaType.ImageFormat;
    
    /// <summary>
    /// This reflects the last destination given to SetInputOutput.
    /// </summary>
    public override ImageFormat OutputFormat => _outputFormat;
    
    public Texture2DDescription[] InputTextureConfig { get; }

    public (ShaderResourceViewDescription, int)[]? InputResourceViewConfig => null;

    public InputResourceDescriptor[]? InputResourceConfig => null;

    /// <summary>
    /// No custom resource views or extra resources are requested, so these return null.
    /// </summary>
    public InputResourceViewConfig[]? InputResourceViewConfigs => null;
    
    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }

    public override ShaderResourceView[] PixelShaderResources => _pixelShaderResources!;
    
    public override RenderTargetView[] RenderTargets => _renderTargets!;
    
    public override SamplerState SamplerState { get; protected set; }

    public override IShaderBuffer[] VertexShaderConstantBuffers { get; }

    public override ShaderResourceView[] VertexShaderResources => null!;

    public override IVertexSystem? VertexSystem => _vertexSystem;

    public void SetInputOutput(IEffectTexture srcTexture, IEffectTexture dstTexture)
    {
        ArgumentNullException.ThrowIfNull(srcTexture, nameof(srcTexture));
        ArgumentNullException.ThrowIfNull(dstTexture, nameof(dstTexture));

        // A destination of R16G16B16A16_Float is reported as half float, and any other format as
        // R8G8B8A8_Unorm.
        var outputPixFmt = dstTexture.Texture.Description.Format == Format.R16G16B16A16_Float
            ? ImagePixelFormatEnum.R16G16B16A16_Float
            : ImagePixelFormatEnum.R8G8B8A8_Unorm;
        
        _outputFormat = new(outputPixFmt, ColorRange.Full, ColorSpace.Bt709);
        
        // The quad is sized from the source texture, which matches the output because the size
        // does not change.
        var outputSize = new Size(srcTexture.Texture.Description.Width, srcTexture.Texture.Description.Height);
        
        // A new quad is built only on the first call or when the size differs, and the previous
        // one is disposed first.
        if (_vertexSystem == null || _vertexSystem.Size != outputSize)
        {
            _vertexSystem?.Dispose();
            _vertexSystem = new(Device.Value, VertexShaderBytes, outputSize);
        }

        _pixelShaderResources = [srcTexture.ShaderResource];
        _renderTargets = [dstTexture.RenderTarget];

        // Output is set last, after the views are bound.
        Output = dstTexture;
    }

    public override void Dispose()
    {
        // Repeated calls return immediately once disposal has completed.
        if (_isDisposed) return;
        try
        {
            _vertexSystem?.Dispose();
            SamplerState?.Dispose();

            _ddfapdInfo.Dispose();
        }
        finally
        {
            // Base disposal and the flag run in finally, so they happen even when releasing a
            // member throws.
            base.Dispose();
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Builds a default-usage, CPU-inaccessible texture description with one mip, one slice, single
    /// sampling and the Shared option. It is bound as a shader resource unless the caller passes
    /// other flags.
    /// </summary>
    private static Texture2DDescription CreateDescription(
        Format format, int width, int height, BindFlags bindFlags = BindFlags.ShaderResource)
    {
        return new()
        {
            Width = width,
            Height = height,
            MipLevels = 1,
            ArraySize = 1,
            Format = format,
            SampleDescription = new(1, 0),
            Usage = ResourceUsage.Default,
            BindFlags = bindFlags,
            CpuAccessFlags = CpuAccessFlags.None,
            OptionFlags = ResourceOptionFlags.Shared
        };
    }
}
