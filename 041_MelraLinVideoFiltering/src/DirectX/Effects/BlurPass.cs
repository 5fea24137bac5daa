/*
 * Runs one direction of the blur as a full-screen pixel shader pass. It compiles its vertex and
 * pixel shaders from a templated source carrying the Gaussian kernel, samples the bound source
 * texture and renders into the bound destination. The constant buffer it reads is shared with its
 * sibling pass and owned by the caller, so Dispose leaves it alone. SetInputOutput must be called
 * before drawing; it rebinds textures and formats and rebuilds the full-screen vertex system when
 * the size changes.
 */
using System.Text;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using TelnoRen.Utilities.Ref;
using Device = SharpDX.Direct3D11.Device;
using Vector2 = SharpDX.Vector2;

namespace MelraLin.Video.Filtering.DirectX.Effects;

internal sealed class BlurPass : EffectSinglePassDxShader
{
	private ImageFormat _inputFormat;
	private bool _isDisposed;
	private ImageFormat _outputFormat;
	private ShaderResourceView[] _pixelShaderResources = null!;
	private RenderTargetView[] _renderTargets = null!;		

	/// <summary>
	/// Linear filtering lets a sample placed between texels blend both. Clamp on U and V repeats
	/// edge texels wherever kernel offsets reach past the image. BorderColor applies only to Border
	/// addressing, so these modes ignore it.
	/// </summary>
	private readonly SamplerStateDescription _samplerStateDescription = new()
	{
		Filter = Filter.MinMagMipLinear,
		AddressU = TextureAddressMode.Clamp,
		AddressV = TextureAddressMode.Clamp,
		AddressW = TextureAddressMode.Wrap,
		BorderColor = Color.Red,
		ComparisonFunction = Comparison.Never,
		MaximumAnisotropy = 0,
		MaximumLod = float.MaxValue,
		MinimumLod = 0,
	};

	private VertexSystemFullScreenPosUv _vertexSystem = null!;

	/// <summary>
	/// Both shader sources come from the same resource and kernel length and differ only in entry
	/// point; the pixel entry name selects the blur direction.
	/// </summary>
	public BlurPass(Ref<Device> device,
		ShaderConstantBuffer<Blur.BlurParameters> blurParametersView,
		string shaderResourceName,
		int taps,
		IShaderCompiler shaderCompiler,
		string pixelShaderFunctionName = "PS",
		string vertexShaderFunctionName = "VS") :

		base(device, shaderCompiler,
			new BlurPassShaderSource(shaderResourceName, pixelShaderFunctionName, taps),
			new BlurPassShaderSource(shaderResourceName, vertexShaderFunctionName, taps),
			null, "vs_5_0", "ps_5_0", "cs_5_0")
	{
		// The sampler is created here and released in Dispose; the shared constant buffer is bound
		// to both shader stages but never disposed by this pass.
		this.SamplerState = new SamplerState(device.Value, _samplerStateDescription);		
		this.PixelShaderConstantBuffers = [blurParametersView];
		this.VertexShaderConstantBuffers = [blurParametersView];
		this._inputFormat = new(ImagePixelFormatEnum.RGBA_8_8_8_8, ColorRange.Full, ColorSpace.Unspecified);
		this._outputFormat = new(ImagePixelFormatEnum.RGBA_8_8_8_8, ColorRange.Full, ColorSpace.Unspecified);
	}

	public override ImageFormat InputFormat
	{
		get { return _inputFormat; }
	}

	public override ImageFormat OutputFormat
	{
		get { return _outputFormat; }
	}

	public override IShaderBuffer[] PixelShaderConstantBuffers { get; }

	public override ShaderResourceView[] PixelShaderResources
	{
		get { return _pixelShaderResources; }
	}

	public override RenderTargetView[] RenderTargets
	{
		get { return _renderTargets; }
	}

	public override SamplerState SamplerState { get; protected set; }

	public override IShaderBuffer[] VertexShaderConstantBuffers { get; }


	/// <summary>
	/// The vertex stage reads no textures.
	/// </summary>
	public override ShaderResourceView[]? VertexShaderResources
	{
		get { return null; }
	}


	public override IVertexSystem VertexSystem
	{
		get { return _vertexSystem; }
	}

	public override void Dispose()
	{
		if (_isDisposed)
		{
			return;
		}

		// base.Dispose runs in finally, so the base resources are released even if disposing the
		// vertex system or sampler throws.
		try
		{
			_vertexSystem?.Dispose();
			this.SamplerState?.Dispose();
		}
		finally
		{
			base.Dispose();
			_isDisposed = true;
		}		
	}
	
	
	public void SetInputOutput(Size size, IEffectTexture? srcTexture,  IEffectTexture dstTexture)
	{
		ArgumentNullException.ThrowIfNull(srcTexture);
		ArgumentNullException.ThrowIfNull(dstTexture);
		// The vertex system is rebuilt only on the first call or when the size changes, and the
		// old one is disposed first; calls with the same size reuse it.
		if(this._vertexSystem == null || this._vertexSystem.Size != size)
		{
			this._vertexSystem?.Dispose();
			this._vertexSystem = new VertexSystemFullScreenPosUv(this.Device.Value, this.VertexShaderBytes, size);
		}
		this._pixelShaderResources = [srcTexture.ShaderResource];
		this._renderTargets = [dstTexture.RenderTarget];
		// The formats follow the source texture as in Blur: half-float RGBA becomes RGBA_F16,
		// anything else 8-bit RGBA.
		var isRgbaF16 = srcTexture.Texture.Description.Format == Format.R16G16B16A16_Float;
		var fmt = isRgbaF16 ? ImagePixelFormatEnum.RGBA_F16 : ImagePixelFormatEnum.RGBA_8_8_8_8;
		this._inputFormat = new ImageFormat(fmt, ColorRange.Full, ColorSpace.Unspecified);
		this._outputFormat = new ImageFormat(fmt, ColorRange.Full, ColorSpace.Unspecified);
		this.Output = dstTexture;
	}
}
