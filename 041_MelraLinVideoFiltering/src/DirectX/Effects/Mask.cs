/*
 * Draws a full-screen quad with a pixel shader that reads two textures, a source and a mask, and
 * writes one render target, passing a single sharpness value to both shader stages. The
 * constructor builds the sampler and the constant buffer and sets both formats to 8-bit RGBA.
 * SetInputOutput, under a lock, rebuilds the quad when the source size changes, binds source then
 * mask as pixel-shader inputs and the destination as target and Output, and re-derives the formats
 * from the source texture. Until it runs, the resource, target and vertex-system members are
 * unset.
 */
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;
using Scope = System.Threading.Lock.Scope;

// ReSharper disable RedundantEmptyObjectOrCollectionInitializer

#pragma warning disable CS9107

namespace MelraLin.Video.Filtering.DirectX.Effects;

#region Mask Effect

/// <summary>
/// GPU mask effect that combines source image with mask texture.
/// Performs image processing using pixel shader over full-screen quad.
/// </summary>
internal sealed class Mask : EffectSinglePassDxShader, IEffectSimple
{
	/// <summary>
	/// Linear filtering with U and V clamped, so edge samples repeat the border pixels instead of
	/// wrapping; BorderColor has no effect because no axis uses Border addressing.
	/// </summary>
	private readonly SamplerStateDescription _samplerStateDescription = new()
	{
		Filter = Filter.MinMagMipLinear,
		AddressU = TextureAddressMode.Clamp,
		AddressV = TextureAddressMode.Clamp,
		AddressW = TextureAddressMode.Wrap,
		BorderColor = SharpDX.Color.Red,
		ComparisonFunction = Comparison.Never,
		MinimumLod = 0,
		MaximumLod = float.MaxValue
	};

	private readonly ShaderConstantBuffer<MaskParameters> _maskParameters;
	private readonly Lock _syncRoot = new();

	private const string ShaderResourceName = @"DirectX.Effects.Mask.hlsl";

	private bool _isDisposed;
	private ImageFormat _inputFormat;
	private ImageFormat _outputFormat;
	private ShaderResourceView[] _pixelShaderResources = null!;
	private RenderTargetView[] _renderTargets = null!;
	private VertexSystemFullScreenPosUv _vertexSystem = null!;

	public Mask(Ref<Device> device, IShaderCompiler shaderCompiler)
		: base(device, shaderCompiler,
			new PixelShaderSourceEmbeddedResource(ShaderResourceName, "PS"),
			new VertexShaderSourceEmbeddedResource(ShaderResourceName, "VS"),
			null, "vs_5_0", "ps_5_0", "cs_5_0")
	{
		// -4 is the value Sharpness returns until it is set.
		_maskParameters = new ShaderConstantBuffer<MaskParameters>(
			device.Value,
			new MaskParameters { Sharp = -4f });

		SamplerState = new SamplerState(device.Value, _samplerStateDescription);

		// The same buffer instance goes to both stages, so a single Sharpness write reaches the
		// vertex and pixel shaders alike.
		PixelShaderConstantBuffers = [_maskParameters];
		VertexShaderConstantBuffers = [_maskParameters];

		_inputFormat = new ImageFormat(
			ImagePixelFormatEnum.R8G8B8A8_UNorm,
			MotionCatalyst.DomainModel.Video.ColorRange.PC,
			MotionCatalyst.DomainModel.Video.ColorSpace.AUTO);

		_outputFormat = new ImageFormat(
			ImagePixelFormatEnum.R8G8B8A8_UNorm,
			MotionCatalyst.DomainModel.Video.ColorRange.PC,
			MotionCatalyst.DomainModel.Video.ColorSpace.AUTO);
	}

	public override IShaderBuffer[] PixelShaderConstantBuffers { get; }
	public override ShaderResourceView[] PixelShaderResources => _pixelShaderResources;
	public override RenderTargetView[] RenderTargets => _renderTargets;
	public override SamplerState SamplerState { get; protected set; }

	public float Sharpness
	{
		get => _maskParameters.Value.Sharp;
		// Writes a whole new struct through Value, so Unused is always zero-defaulted.
		set => _maskParameters.Value = new MaskParameters { Sharp = value };
	}

	public override IShaderBuffer[] VertexShaderConstantBuffers { get; }
	public override ShaderResourceView[]? VertexShaderResources => null;
	public override IVertexSystem VertexSystem => _vertexSystem;
	public override ImageFormat InputFormat => _inputFormat;
	public override ImageFormat OutputFormat => _outputFormat;

	public override void Dispose()
	{
		// Makes a repeated Dispose a no-op.
		if (_isDisposed)
		{
			return;
		}

		// The finally block runs base.Dispose and sets the flag even if releasing one of these
		// members throws.
		try
		{
			SamplerState?.Dispose();
			_vertexSystem?.Dispose();
			_maskParameters.Dispose();
		}
		finally
		{
			base.Dispose();
			_isDisposed = true;
		}
	}

	public void SetInputOutput(IEffectTexture srcTexture, IEffectTexture maskTexture, IEffectTexture dstTexture)
	{
		ArgumentNullException.ThrowIfNull(srcTexture);
		ArgumentNullException.ThrowIfNull(maskTexture);
		ArgumentNullException.ThrowIfNull(dstTexture);

		// Keeps concurrent callers from interleaving the quad rebuild, binding arrays and formats.
		using (_syncRoot.EnterScope())
		{
			var desc = srcTexture.Texture.Description;
			Size textureSize = new(desc.Width, desc.Height);
			// Same-size frames reuse the quad; for example 1920x1080 frames keep it, and a switch
			// to 1280x720 disposes and recreates it from the base class's vertex shader bytes.
			if (_vertexSystem == null || _vertexSystem.Size != textureSize)
			{
				_vertexSystem?.Dispose();
				_vertexSystem = new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes, textureSize);
			}

			// Slot 0 is the source and slot 1 the mask; the mask's size is not checked against the
			// source.
			_pixelShaderResources = [srcTexture.ShaderResource, maskTexture.ShaderResource];
			_renderTargets = [dstTexture.RenderTarget];

			// Only a R16G16B16A16_Float source gives the 16-bit RGBA label; every other format is
			// labelled 8-bit RGBA.
			var pixelFormat = desc.Format == global::SharpDX.DXGI.Format.R16G16B16A16_Float
				? ImagePixelFormatEnum.R16G16B16A16_UNorm
				: ImagePixelFormatEnum.R8G8B8A8_UNorm;

			_inputFormat = new ImageFormat(pixelFormat,
				MotionCatalyst.DomainModel.Video.ColorRange.PC,
				MotionCatalyst.DomainModel.Video.ColorSpace.AUTO);

			_outputFormat = new ImageFormat(pixelFormat,
				MotionCatalyst.DomainModel.Video.ColorRange.PC,
				MotionCatalyst.DomainModel.Video.ColorSpace.AUTO);

			Output = dstTexture;
		}
	}

	#region  constant buffer structures 

	/// <summary>
	/// Constant buffer for mask parameters.
	/// 16-byte aligned for HLSL compatibility.
	/// </summary>
	private record struct MaskParameters
	{
		public float Sharp;
		/// <summary>
		/// Pads the 4-byte Sharp to a full 16-byte constant register (4 + 12 bytes).
		/// </summary>
		public readonly global::SharpDX.Vector3 Unused;
	}

	#endregion
}

#endregion
