using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using SharpDX;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace MelraLin.Video.Filtering.DirectX.Effects;

/// <summary>
/// Remaps the input texture through lens-correction lookup textures.
/// </summary>
internal sealed class Remap : EffectSinglePassDxShader, IEffectSimple, IEffectProcessor
{
    private const string ShaderResourceName = "DirectX.Effects.Remap.hlsl";
    private bool _isDisposed;

    /// <summary>
    /// Manages the sampler configuration used to sample the input texture.
    /// </summary>
    private readonly SamplerStateDescription _samplerStateDescription = new()
    {
        Filter = Filter.MinMagMipLinear,
        AddressU = TextureAddressMode.Border,
        AddressV = TextureAddressMode.Border,
        AddressW = TextureAddressMode.Border,
        BorderColor = Color.Black,
        ComparisonFunction = Comparison.Never,
        MinimumLod = 0,
        MaximumLod = float.MaxValue
    };

    private ImageFormat _inputFormat;
    private ImageFormat _outputFormat;

    /// <summary>
    /// An array of shader resources that are used as inputs for the pixel shader.
    /// </summary>
    private ShaderResourceView[]? _pixelShaderResources;

    /// <summary>
    /// An array of render targets that represent the texture(s) where the output of the pixel shader will be rendered.
    /// </summary>
    private RenderTargetView[]? _renderTargets;

    /// <summary>
    /// Draws a full screen quad (2 triangles) to the vertex shader
    /// </summary>
    private VertexSystemFullScreenPosUv? _vertexSystem;

    /// <summary>
    /// Builds the remapping textures from the camera matrix and distortion coefficients.
    /// </summary>
    private readonly LensIntrinsicRemapHelper _remapHelper;

    /// <summary>
    /// Map textures sized to the last source frame; disposed and rebuilt whenever the maps are
    /// marked dirty, and released again in Dispose.
    /// </summary>
    private LensIntrinsicRemapHelper.MappingTextures _mapResources;

    /// <summary>
    /// Starts true so the first SetInputOutput always builds maps; set again when the frame size or
    /// camera parameters change, cleared only after new maps exist.
    /// </summary>
    private bool _mapsDirty = true;

    private readonly Lock _syncRoot = new();

    public Remap(Ref<Device> device, IShaderCompiler shaderCompiler)
        : base(device, shaderCompiler,
            new PixelShaderSourceEmbeddedResource(ShaderResourceName), new VertexShaderSourceEmbeddedResource(ShaderResourceName))
    {
        Parameters = new ShaderConstantBuffer<Params>(
            device.Value,
            new Params(),
            ResourceUsage.Default,
            CpuAccessFlags.None,
            ResourceOptionFlags.None,
            0);

        PixelShaderConstantBuffers = [Parameters];
        VertexShaderConstantBuffers = [Parameters];

        SamplerState = new SamplerState(device.Value, _samplerStateDescription);

        _remapHelper = new LensIntrinsicRemapHelper(device.Share());

        _inputFormat = new ImageFormat(ImagePixelFormatEnum.Bgra32, ColorRange.Full, ColorSpace.Srgb);
        _outputFormat = new ImageFormat(ImagePixelFormatEnum.Bgra32, ColorRange.Full, ColorSpace.Srgb);
    }
    
    public ShaderConstantBuffer<Params> Parameters { get; }

    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }

    public override ShaderResourceView[]? PixelShaderResources => _pixelShaderResources;

    public override RenderTargetView[]? RenderTargets => _renderTargets;


    public override SamplerState SamplerState { get; protected set; }

    public override IShaderBuffer[] VertexShaderConstantBuffers { get; }

    public override ShaderResourceView[]? VertexShaderResources => null;

    public override IVertexSystem? VertexSystem => _vertexSystem;
    
    public LensIntrinsicsCorrectFilter? FilterValues { get; private set; }

    public override ImageFormat InputFormat => _inputFormat;

    /// <inheritdoc />
    public override ImageFormat OutputFormat => _outputFormat;

    
    #region IDisposable Members

    /// <summary>
    /// Releases the helper, the map textures, the quad, the sampler and the constant buffer before
    /// the base class, and marks disposed even if one of those throws, so a second call does
    /// nothing.
    /// </summary>
    public override void Dispose()
    {
        if (_isDisposed) return;
        
        try
        {
            _remapHelper.Dispose();
            _mapResources.Dispose();
            _vertexSystem?.Dispose();
            SamplerState?.Dispose();
            Parameters.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    #endregion

    #region IEffectSimple Members

    /// <summary>
    /// Sets the input and output textures for the effect system.
    /// </summary>
    /// <param name="srcTexture">The input texture to be processed by the effect.</param>
    /// <param name="dstTexture">The output texture where the processed result will be stored.</param>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="srcTexture"/> or <paramref name="dstTexture"/> is null.</exception>
    public void SetInputOutput(IEffectTexture srcTexture, IEffectTexture dstTexture)
    {
        ArgumentNullException.ThrowIfNull(srcTexture);
        ArgumentNullException.ThrowIfNull(dstTexture);
        
        // Held for the whole rebind so the quad, the map textures and the bound resource array
        // always describe the same frame size.
        using var lockScope = _syncRoot.EnterScope();

        var outTextureResolution = new Size(srcTexture.Texture.Description.Width, srcTexture.Texture.Description.Height);

        // A new source size invalidates both the quad and the lookup maps, because the maps are
        // built per source pixel size.
        if (_vertexSystem == null || _vertexSystem.Size != outTextureResolution)
        {
            _vertexSystem?.Dispose();
            _vertexSystem = new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes, outTextureResolution);
            _mapsDirty = true;
        }
        
        if (_mapsDirty)
        {
            var sourceSize = new System.Drawing.Size(
                srcTexture.Texture.Description.Width, srcTexture.Texture.Description.Height);
            // The old maps are released before being replaced; the previous SRVs must no longer be
            // bound when this runs.
            _mapResources.Dispose();
            _mapResources = _remapHelper.CreateMapTextures(sourceSize);
            _mapsDirty = false;
        }

        // Slot order matters to the shader: 0 is the source frame, 1 the X map, 2 the Y map.
        _pixelShaderResources =
        [
            srcTexture.ShaderResource,
            _mapResources.MapXResource,
            _mapResources.MapYResource
        ];
        _renderTargets = [dstTexture.RenderTarget];
        
        // Half-float sources are reported as Rgba16Float; every other format is reported as
        // Bgra32, so input and output formats always follow the source texture.
        var pixelFormat = srcTexture.Texture.Description.Format is SharpDX.DXGI.Format.R16G16B16A16_Float 
            ? ImagePixelFormatEnum.Rgba16Float
            : ImagePixelFormatEnum.Bgra32;
        _inputFormat = new ImageFormat(pixelFormat, ColorRange.Full, ColorSpace.Srgb);
        _outputFormat = new ImageFormat(pixelFormat, ColorRange.Full, ColorSpace.Srgb);

        Output = dstTexture;
    }

    /// <summary>
    /// Updates the parameters for the remapping operation based on the specified filter configuration.
    /// </summary>
    /// <param name="filter">The filter containing camera matrix and distortion coefficients used to configure the remapping parameters. Cannot be null.</param>
    public void UpdateParameters(LensIntrinsicsCorrectFilter filter)
    {
        // The constant buffer carries no fields, so it is reset to an empty value on every call.
        Parameters.Value = new();


        // Maps are rebuilt only when the camera matrix or distortion coefficients actually change,
        // compared element by element; identical values keep the existing textures.
        if (FilterValues == null ||
            !filter.CameraMatrix.AsSpan().SequenceEqual(FilterValues.CameraMatrix) ||
            !filter.DistortionCoefficients.AsSpan().SequenceEqual(FilterValues.DistortionCoefficients))
        {
            _remapHelper.SetParameters(filter.CameraMatrix, filter.DistortionCoefficients);
            _mapsDirty = true;
        }

        FilterValues = filter;
    }

    #endregion

    #region Nested type: Params

    /// <summary>
    /// Constant buffers must be a multiple of 16 bytes, so the empty struct is given a 16-byte
    /// size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4 * 4)]
    internal struct Params : IEquatable<Params>
    {
        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override readonly string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(nameof(Params));
            builder.Append(" { ");
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }

            builder.Append('}');
            return builder.ToString();
        }

        private readonly bool PrintMembers(StringBuilder builder)
        {
            return false;
        }

        public static bool operator !=(Params left, Params right)
        {
            return !(left == right);
        }
        
        public static bool operator ==(Params left, Params right)
        {
            return left.Equals(right);
        }

        public override readonly int GetHashCode()
        {
            return 0;
        }

        public override readonly bool Equals(object? obj)
        {
            return obj is Params @params && Equals(@params);
        }
        
        /// <summary>
        /// The struct has no fields, so every instance is equal; this matches the constant hash
        /// code.
        /// </summary>
        public readonly bool Equals(Params other)
        {
            return true;
        }
    }

    #endregion
}
