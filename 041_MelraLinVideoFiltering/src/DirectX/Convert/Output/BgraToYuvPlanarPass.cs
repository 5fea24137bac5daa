/*
 * Renders one plane of the planar YUV conversion into its own texture. Through the base effect
 * pass, it loads pixel and vertex entry points from one embedded shader resource. It owns a render
 * target, a constant buffer holding the matrix and channel, and a linear clamping sampler.
 * VertexSystem and PixelShaderResources stay null until SetInput runs. SetInput builds a
 * full-screen quad sized to the output texture and collects the source views. Dispose releases the
 * owned resources and then the base.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Utils;
using MelraLin.Utils.Types;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;
using TelnoRen.Utilities.Ref;
using Buffer = System.Buffer;

namespace MelraLin.Video.Filtering.DirectX.Convert.Output;

/*
 Resources:
 https://learn.microsoft.com/en-us/windows/win32/medfound/recommended-8-bit-yuv-formats-for-video-rendering#420-planar-420p-yv12-yuv-i420-420-semi-planar-nv12
 https://learn.microsoft.com/en-us/windows/win32/medfound/video-subtype-guids
 https://learn.microsoft.com/en-us/windows/win32/direct3dtools/dx-graphics-formats#Video
 https://learn.microsoft.com/en-us/windows/win32/direct3d9/supported-yuv-formats
*/
public sealed class BgraToYuvPlanarPass : EffectSinglePassDxShader
{
    /// <summary>
    /// Both render target and Output; its size comes from texDesc, so it is full size or subsampled
    /// depending on the channel.
    /// </summary>
    private readonly EffectTexture _texture;
    private readonly ShaderConstantBuffer<BgraToYuvPlanar.YuvPassParameters> _yuvPassParameters;

    /// <summary>
    /// Linear filtering with clamped U and V, so samples at the frame edge do not wrap to the
    /// opposite side.
    /// </summary>
    private readonly SamplerStateDescription _samplerStateDescription = new()
    {
        Filter = Filter.MinMagMipLinear,
        AddressU = TextureAddressMode.Clamp,
        AddressV = TextureAddressMode.Clamp,
        AddressW = TextureAddressMode.Wrap,
        BorderColor = (RawColor4)Color.Red,
        ComparisonFunction = Comparison.Never,
        MinimumLod = 0,
        MaximumLod = float.MaxValue,
        MaximumAnisotropy = 1
    };

    private bool _isDisposed;


    public BgraToYuvPlanarPass(
        Ref<Device> device,
        Texture2DDescription texDesc,
        BgraToYuvPlanar.YuvPassParameters yuvPassParameters,
        string shaderResourceName,
        IShaderCompiler shaderCompiler,
        string pixelShaderFunctionName        = "PS",
        string vertexShaderFunctionName       = "VS")
        : base(
            device: device,
            shaderCompiler: shaderCompiler,
            pixelShaderSource:  new ShaderSourceEmbeddedResource(shaderResourceName, pixelShaderFunctionName),
            vertexShaderSource: new ShaderSourceEmbeddedResource(shaderResourceName, vertexShaderFunctionName)
        )
    {
        SamplerState = new SamplerState(device.Value, _samplerStateDescription);
        // One constant buffer is bound to both shader stages, so both see the same matrix and
        // channel.
        _yuvPassParameters = new(device.Value, yuvPassParameters);
        PixelShaderConstantBuffers = [_yuvPassParameters];
        VertexShaderConstantBuffers = [_yuvPassParameters];

        // Created with both a render target and a shader resource view, so this pass can draw into
        // it and a later stage can sample it.
        _texture = new EffectTexture(
            device: Device.Share(),
            texDesc: texDesc,
            createRenderTarget: true,
            texture: null,
            renderTargetViewDescription: default,
            createShaderResourceView: true);

        RenderTargets = [_texture.RenderTarget];
        Output = _texture;
    }


    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }

    public override ShaderResourceView[]? PixelShaderResources
    {
        get => _pixelShaderResources;
    }
    public override RenderTargetView[]? RenderTargets { get; }
    public override SamplerState? SamplerState { get; protected set; }
    public override IShaderBuffer[] VertexShaderConstantBuffers { get; }
    public override ShaderResourceView[]? VertexShaderResources => null!;
    public override IVertexSystem? VertexSystem { get => _vertexSystem; }
    public override ImageFormat InputFormat => new(ImagePixelFormatEnum.R16, ColorRange.Unknown, ColorSpace.Rgb);
    public override ImageFormat OutputFormat => new(ImagePixelFormatEnum.R8_Unorm, ColorRange.Full, ColorSpace.BT709);

    /// <summary>
    /// The try/finally makes the base disposal and the flag run even if releasing an owned resource
    /// throws.
    /// </summary>
    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _texture.Dispose();
            _vertexSystem?.Dispose();
            SamplerState?.Dispose();
            _yuvPassParameters.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    private VertexSystemFullScreenPosUv? _vertexSystem = null;
    private SharpDX.Direct3D11.ShaderResourceView[]? _pixelShaderResources;

    // That maybe not the best way to go, but for now it is what it is
    public void SetInput(params IEffectTexture[] srcTextures)
    {
        // A null array throws. Each texture's ShaderResource is collected in array order, and that
        // order becomes the pixel shader resource slots.
        ArgumentNullException.ThrowIfNull(srcTextures, nameof(srcTextures));

        // Taken from the output texture, so channel 1 and 2 passes get a quad matching their
        // subsampled size.
        Size size = new (Output.Texture.Description.Width, Output.Texture.Description.Height);

        // The quad is rebuilt only when it is missing or its size changed, and the old one is
        // released first.
        if (_vertexSystem is null ||  _vertexSystem.Size != size)
        {
            _vertexSystem?.Dispose();
            _vertexSystem = new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes, size);
        }

        // Set the Shader Resource
        _pixelShaderResources = srcTextures.Select(v => v.ShaderResource).ToArray();
    }
}
