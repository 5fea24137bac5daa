/*
 * Renders one full-screen pixel-shader pass from BGRA source textures into its own render-target
 * texture. A linear, clamping sampler reads the source. The RGB-to-YUV matrix is bound as a
 * constant buffer to both the vertex and pixel stages. The pixel and vertex entry points are
 * chosen by name from one embedded HLSL resource. SetInput must run before rendering, because it
 * creates the vertex system and fills the pixel shader resources, which are null until then.
 */
using System.Linq;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Utils.Types;
using SharpDX;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;
using ColorRange = MelraLin.MotionCatalyst.DomainModel.Video.ColorRange;
using Resource = SharpDX.Direct3D11.Resource;

namespace MelraLin.Video.Filtering.DirectX.Convert.Output;

public sealed class BgraToYuvPackedPass : EffectSinglePassDxShader
{
    /// <summary>
    /// Linear filtering blends neighbouring texels when the target is smaller than the source.
    /// Clamp on U and V repeats edge texels instead of wrapping to the opposite side.
    /// </summary>
    private readonly SamplerStateDescription _samplerStateDescription = new()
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

    private readonly EffectTexture _texture;
    private readonly ShaderConstantBuffer<BgraToYuvPacked.YuvPassParameters> _yuvPassParameters;
    private bool _isDisposed;

    private ShaderResourceView[] _pixelShaderResources = null!;
    private VertexSystemFullScreenPosUv _vertexSystem = null!;

    public BgraToYuvPackedPass(Ref<Device> device,
        Ref<Texture2D>? texture,
        Texture2DDescription texDesc,
        BgraToYuvPacked.YuvPassParameters yuvPassParameters, IShaderCompiler shaderCompiler,
        string shaderResourceName,
        string pixelShaderFunctionName = "PS", string vertexShaderFunctionName = "VS")
        : base(device, shaderCompiler,
            new ShaderSourceEmbeddedResource(shaderResourceName, pixelShaderFunctionName),
            new ShaderSourceEmbeddedResource(shaderResourceName, vertexShaderFunctionName)
        )
    {
        // The sampler is created from the description above and released in Dispose.
        SamplerState = new SamplerState(device.Value, _samplerStateDescription);


        // Initialise shader buffer
        // Resources are not dynamic
        _yuvPassParameters = new ShaderConstantBuffer<BgraToYuvPacked.YuvPassParameters>(device.Value,
            yuvPassParameters);

        // The same buffer is bound to both stages, so they read an identical matrix.
        PixelShaderConstantBuffers = [_yuvPassParameters];
        VertexShaderConstantBuffers = [_yuvPassParameters];

        // The render-target view uses the description's own format, such as R8G8_UNorm for the
        // NV12 chroma plane.
        _texture = new EffectTexture(Device.Share(), texDesc, false, texture,
            new RenderTargetViewDescription
            {
                Format = texDesc.Format,
                Dimension = RenderTargetViewDimension.Texture2D
            }, true);

        RenderTargets = [_texture.RenderTarget];

        Output = _texture;
    }

    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }
    public override ShaderResourceView[] PixelShaderResources => _pixelShaderResources;
    public override RenderTargetView[] RenderTargets { get; }
    public override SamplerState SamplerState { get; protected set; }
    public override IShaderBuffer[] VertexShaderConstantBuffers { get; }
    public override ShaderResourceView[] VertexShaderResources => null!;
    public override IVertexSystem VertexSystem => _vertexSystem;

    public override ImageFormat InputFormat =>
        new(ImagePixelFormatEnum.BGRA,
            ColorRange.Full,
            MelraLin.MotionCatalyst.DomainModel.Video.ColorSpace.Rgb);

    public override ImageFormat OutputFormat =>
        new(ImagePixelFormatEnum.NV12, ColorRange.Limited,
            MelraLin.MotionCatalyst.DomainModel.Video.ColorSpace.Bt709);


    /// <summary>
    /// The finally block still runs base disposal and sets the flag when one of the disposals
    /// throws; any disposals after the throwing one are skipped. The vertex system may be null if
    /// SetInput was never called.
    /// </summary>
    public override void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            _vertexSystem?.Dispose();
            _texture.Dispose();
            _yuvPassParameters.Dispose();
            SamplerState?.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }


    public void SetInput(params IEffectTexture[] srcTextures)
    {
        ArgumentNullException.ThrowIfNull(srcTextures);

        // The size is that of the output target, not the source. For example, a 960x540 chroma
        // target gets a 960x540 full-screen quad.
        var size = new Size(Output.Texture.Description.Width, Output.Texture.Description.Height);

        // When no vertex system exists yet, null compares unequal to the size, so one is created.
        // Later calls rebuild it only when the target size differs.
        if (_vertexSystem?.Size != size)
        {
            _vertexSystem?.Dispose();
            _vertexSystem =
                new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes, size);
        }

        // Source i becomes pixel shader resource slot i, replacing the previous array on every
        // call.
        _pixelShaderResources = srcTextures.Select(v => v.ShaderResource).ToArray();
    }
}
