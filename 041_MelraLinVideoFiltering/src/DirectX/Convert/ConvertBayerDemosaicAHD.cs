/*
 * Converts a single-channel Bayer mosaic frame into a full-color RGBA image in one full-screen
 * shader pass. The constructor chooses an 8- or 16-bit single-channel texture format from the
 * Bayer bit depth, checks that the device can sample it, and describes the input texture. It also
 * uploads size, reciprocal size, first-red offset and bit-depth scale into one constant buffer
 * that the vertex and pixel stages share. SetInputOutput must run before drawing: it binds the
 * source view and destination target, derives the reported output format, and rebuilds the
 * full-screen quad only when the size changes. Dispose releases the quad, sampler and buffer
 * before the base class.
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

public sealed class ConvertBayerDemosaicAHD : EffectSinglePassDxShader, IConvert
{
    /// <summary>
    /// The pixel entry point "PS" and the vertex entry point "VS" are both compiled from this one
    /// embedded HLSL resource.
    /// </summary>
    private const string ResourceName = "DirectX.Convert.ConvertBayerDemosaicAHD.hlsl";

    private readonly ImageMediaType _inputMediaType;
    private readonly ShaderConstantBuffer<SourceInfo> _sourceInfo;
    
    /// <summary>
    /// Linear filtering with mirror addressing means neighbour reads past an image edge reflect
    /// back into the image instead of leaving it.
    /// </summary>
    private readonly SamplerStateDescription _samplerStateDescription = new()
    {
        Filter         = Filter.MinMagMipLinear,
        AddressU       = TextureAddressMode.Mirror,
        AddressV       = TextureAddressMode.Mirror,
        AddressW       = TextureAddressMode.Mirror,
        ComparisonFunction = Comparison.Never,
        MinimumLod     = 0,
        MaximumLod     = float.MaxValue
    };

    /// <summary>
    /// These three stay null until SetInputOutput fills them, and the overrides below return them
    /// with the null-forgiving operator.
    /// </summary>
    private RenderTargetView[]? _renderTargets;
    private VertexSystemFullScreenPosUv? _vertexSystem;
    private ShaderResourceView[]? _pixelShaderResources;
    /// <summary>
    /// This is the reported output format until SetInputOutput replaces it with one derived from
    /// the destination texture.
    /// </summary>
    private ImageFormat _outputFormat = new(ImagePixelFormatEnum.R8G8B8A8_Unorm, ColorRange.Full, ColorSpace.Bt709);
    
    private bool _isDisposed;
    
    /// <summary>
    /// Size = 64 keeps the struct a multiple of 16 bytes, as Direct3D constant buffers require. Its
    /// eight floats fill 32 bytes and the rest is padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 64)]
    public struct SourceInfo : IEquatable<SourceInfo>
    {
        public Vector2 Size;      
        public Vector2 SizeInv;  
        public Vector2 FirstRed; 
        public float BitDepthScale;
        public float _Pad;
        
        /// <summary>
        /// The _Pad field is left out of equality and hashing.
        /// </summary>
        public bool Equals(SourceInfo other) =>
            Size.Equals(other.Size) &&
            SizeInv.Equals(other.SizeInv) &&
            FirstRed.Equals(other.FirstRed) &&
            BitDepthScale.Equals(other.BitDepthScale);

        public override bool Equals(object? obj) => obj is SourceInfo other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(Size, SizeInv, FirstRed, BitDepthScale);
    }
    
    public ConvertBayerDemosaicAHD(Ref<Device> device, ImageMediaType inputMediaType, IShaderCompiler shaderCompiler)
        : base(device, shaderCompiler, new ShaderSourceEmbeddedResource(ResourceName, "PS"), new ShaderSourceEmbeddedResource(ResourceName, "VS"), null)
    {
        ArgumentNullException.ThrowIfNull(inputMediaType, nameof(inputMediaType));
        _inputMediaType = inputMediaType;
        
        // Depths above 8 bits, such as 10 or 12, use R16_UNorm, and 8 bits or fewer use R8_UNorm.
        var rawFormat = inputMediaType.ImageFormat.PixelFormat.GetBayerBitsPerPixel() > 8 ? Format.R16_UNorm : Format.R8_UNorm;
        
        device.Value.AssertSupportsFormat(rawFormat, FormatSupport.Texture2D, FormatSupport.ShaderSample);
        
        var textureConfig = CreateDescription(rawFormat, inputMediaType.Size.Width, inputMediaType.Size.Height);
        InputTextureConfig = [textureConfig];

        var firstRed = BayerPatternHelper.CalculateFirstRed(inputMediaType.ImageFormat.PixelFormat);

        // For a 1920x1080 input, SizeInv is (1/1920, 1/1080), roughly (0.000521, 0.000926), which
        // is one texel step in UV space.
        var info = new SourceInfo
        {
            Size          = new(textureConfig.Width, textureConfig.Height),
            SizeInv       = new(1f / textureConfig.Width, 1f / textureConfig.Height),
            FirstRed      = new(firstRed.X, firstRed.Y),
            BitDepthScale = inputMediaType.ImageFormat.PixelFormat.GetBitDepthNormalizationScale()
        };
        
        // The buffer gets these values once at creation, and nothing in this class writes it
        // again.
        _sourceInfo = new(device.Value, info, ResourceUsage.Default, CpuAccessFlags.None, ResourceOptionFlags.None);
        
        // The same array goes to both stages, so vertex and pixel shaders read one shared buffer.
        IShaderBuffer[] constantBuffers = [_sourceInfo];
        var pixelShaderBuffers = constantBuffers;

        VertexShaderConstantBuffers = constantBuffers;
        PixelShaderConstantBuffers  = pixelShaderBuffers;
        
        SamplerState = new(device.Value, _samplerStateDescription);
    }
    
    /// <summary>
    /// Demosaicing keeps the resolution, so output size equals input size.
    /// </summary>
    public Size GetOutputSize(Size inputSize) => inputSize;

    public override ImageFormat InputFormat => _inputMediaType.ImageFormat;
    
    public override ImageFormat OutputFormat => _outputFormat;
    
    public Texture2DDescription[] InputTextureConfig { get; }

    public (ShaderResourceViewDescription, int)[]? InputResourceViewConfig => null;

    public InputResourceDescriptor[]? InputResourceConfig => null;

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
        
        // Only an R16G16B16A16_Float destination is reported as half float. Every other
        // destination format is reported as R8G8B8A8_Unorm.
        var outputPixFmt = dstTexture.Texture.Description.Format == Format.R16G16B16A16_Float
            ? ImagePixelFormatEnum.R16G16B16A16_Float
            : ImagePixelFormatEnum.R8G8B8A8_Unorm;
        
        _outputFormat = new(outputPixFmt, ColorRange.Full, ColorSpace.Bt709);
        
        var outputSize = new Size(srcTexture.Texture.Description.Width, srcTexture.Texture.Description.Height);
        
        // The quad is reused across frames of the same size. On a size change the old one is
        // disposed before a new one replaces it.
        if (_vertexSystem == null || _vertexSystem.Size != outputSize)
        {
            _vertexSystem?.Dispose();
            _vertexSystem = new(Device.Value, VertexShaderBytes, outputSize);
        }

        _pixelShaderResources = [srcTexture.ShaderResource];
        _renderTargets = [dstTexture.RenderTarget];

        Output = dstTexture;
    }

    public override void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            _vertexSystem?.Dispose();
            SamplerState?.Dispose();

            _sourceInfo.Dispose();
        }
        finally
        {
            // Running in finally means base disposal and the disposed flag happen even if
            // releasing a member throws, and the early return makes later calls do nothing.
            base.Dispose();
            _isDisposed = true;
        }
    }

    /// <summary>
    /// The description asks for a single-sampled texture with one mip level and one array slice,
    /// default GPU usage and no CPU access. It is bound only as a shader resource unless another
    /// bind flag is passed.
    /// </summary>
    private static Texture2DDescription CreateDescription(Format format, int width, int height, BindFlags bindFlags = BindFlags.ShaderResource)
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
