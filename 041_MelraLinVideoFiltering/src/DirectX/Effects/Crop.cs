/*
 * Crops or pads a frame on the GPU by drawing a full-screen quad whose UVs are remapped into the
 * kept part of the source. Cropping holds the crop amounts and the pad colour. SetInputOutput must
 * run before drawing with new textures: it sizes the vertex system to the output, checks the
 * destination size, and writes the UV transform into one constant buffer shared by the vertex and
 * pixel stages. It then binds the source and the target. Samples that fall outside the source, as
 * with negative crops, get the sampler's border colour, which tracks PadColor.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Win32;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using TelnoRen.Utilities.Ref;
using System.Diagnostics.CodeAnalysis;
using Color = System.Drawing.Color;
using Device = SharpDX.Direct3D11.Device;
using DxColor = SharpDX.Color;
using Texture2D = SharpDX.Direct3D11.Texture2D;
using Matrix = SharpDX.Matrix;
using Vector3 = SharpDX.Vector3;

namespace MelraLin.Video.Filtering.DirectX.Effects;

internal sealed class Crop : EffectSinglePassDxShader, IEffectSimple, IEffectProcessor
{
	private const string ShaderResourceName = "DirectX.Effects.Crop.hlsl";

	private readonly ShaderConstantBuffer<Parameters> _parameters;

	private bool _isDisposed;

	private ImageFormat _inputFormat;

	private ImageFormat _outputFormat;

	private ShaderResourceView[]? _pixelShaderResources;

	private RenderTargetView[]? _renderTargets;

	private VertexSystemFullScreenPosUv? _vertexSystem;

	private CropParameters _cropping;

	/// <summary>
	/// Border addressing returns BorderColor for UVs outside 0–1. The description is kept so that a
	/// new pad colour can rebuild the sampler from it.
	/// </summary>
	private SamplerStateDescription _samplerStateDescription = new()
	{
		Filter = Filter.MinMagMipLinear,
		AddressU = TextureAddressMode.Border,
		AddressV = TextureAddressMode.Border,
		AddressW = TextureAddressMode.Border,
		BorderColor = SharpDX.Color.Black,
		ComparisonFunction = Comparison.Never,
		MinimumLod = 0,
		MaximumLod = float.MaxValue
	};

	private readonly Lock _syncRoot = new();

	public CropParameters Cropping
	{
		get { return _cropping; }
		set
		{
			var borderColor = new SharpDX.Color4(value.PadColor.R/255f, value.PadColor.G/255f, value.PadColor.B/255f, value.PadColor.A/255f);
			// D3D11 sampler states cannot be changed after creation, so the sampler is replaced
			// only when the converted colour differs. For example, PadColor (255,0,0,255) becomes
			// (1,0,0,1).
			if (!borderColor.Equals((SharpDX.Color4)SamplerState.Description.BorderColor))
			{
				SamplerState.Dispose();
				_samplerStateDescription = _samplerStateDescription with { BorderColor = borderColor };
				SamplerState = new SamplerState(Device.Value, _samplerStateDescription);
			}

			_cropping = value;
		}
	}

	public override IShaderBuffer[]? PixelShaderConstantBuffers { get; }

	public override ShaderResourceView[]? PixelShaderResources => _pixelShaderResources;

	public override RenderTargetView[]? RenderTargets => _renderTargets;

	public override SamplerState? SamplerState { get; protected set; }

	public override IShaderBuffer[]? VertexShaderConstantBuffers { get; }

	public override ShaderResourceView[]? VertexShaderResources { get; } = null;

	public override IVertexSystem? VertexSystem => _vertexSystem;

	public override Size GetOutputSize(Size srcSize)
	{
		return Cropping.CalculateOutputSizeInt(srcSize);
	}

	public override ImageFormat InputFormat => _inputFormat;

	public override ImageFormat OutputFormat => _outputFormat;

	public Crop(Ref<Device> device, IShaderCompiler shaderCompiler)
		: base(device, shaderCompiler,
			new PixelShaderSourceEmbeddedResource(ShaderResourceName, "PS"),
			new VertexShaderSourceEmbeddedResource(ShaderResourceName, "VS")
		)
	{
		_parameters = new ShaderConstantBuffer<Parameters>(device.Value, new Parameters());
		PixelShaderConstantBuffers = [_parameters];
		VertexShaderConstantBuffers = [_parameters];
		SamplerState = new SamplerState(device.Value, _samplerStateDescription);

		// These defaults are used until SetInputOutput derives the format from the source texture.
		_inputFormat = new ImageFormat(
			ImagePixelFormatEnum.Argb32,
			ColorRange.Full,
			ColorSpace.BT709
		);
		_outputFormat = new ImageFormat(
			ImagePixelFormatEnum.Argb32,
			ColorRange.Full,
			ColorSpace.BT709
		);
	}

	public override void Dispose()
	{
		// Repeat calls return early. The finally block still disposes the base and sets the flag
		// if releasing one resource throws.
		if (_isDisposed)
		{
			return;
		}

		try
		{
			SamplerState.Dispose();
			_vertexSystem?.Dispose();
			_parameters.Dispose();
		}
		finally
		{
			base.Dispose();
			_isDisposed = true;
		}
	}

	public void SetInputOutput(IEffectTexture srcTexture, IEffectTexture dstTexture)
	{
		ArgumentNullException.ThrowIfNull(srcTexture);
		ArgumentNullException.ThrowIfNull(dstTexture);

		lock(_syncRoot)
		{
			var inputSize = new Size(srcTexture.Texture.Description.Width, srcTexture.Texture.Description.Height);
			var outputSize = Cropping.CalculateOutputSize(inputSize);

			// The quad is rebuilt only when the float output size changes, so repeated calls with
			// the same source and cropping reuse it.
			if(_vertexSystem is null || !_vertexSystem.Size.Equals(outputSize))
			{
				_vertexSystem?.Dispose();
				_vertexSystem = new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes, outputSize);
			}

			var outputSizeInt = Cropping.CalculateOutputSizeInt(inputSize);
			// The destination is checked against the truncated integer size. For example, 1920 −
			// 100.5 gives 1819.5, so the destination must be 1819 pixels wide.
			if(dstTexture.Texture.Description.Width != outputSizeInt.Width
				|| dstTexture.Texture.Description.Height != outputSizeInt.Height)
			{
				throw new ArgumentException("Destination texture not same size as input+cropping");
			}

			var shifTransform = Matrix.Translation(
				(float)(Cropping.CropLeft / inputSize.Width),
				(float)(Cropping.CropTop / inputSize.Height),
				0);
			var scaleTransform = Matrix.Scaling(
				new Vector3(outputSize.Width / inputSize.Width, outputSize.Height / inputSize.Height, 1));
			// With SharpDX's row-vector convention, this scales first and then shifts. For
			// example, 1920×1080 with CropLeft 100, CropRight 20 and CropTop 40 gives a 1800×1040
			// output, a scale of (0.9375, 0.963) and a shift of (0.052, 0.037). So u 0 maps to
			// 100/1920 and u 1 maps to 1900/1920.
			var uvTransform = scaleTransform * shifTransform;

			var paramsValue = new Parameters
			{
				UVTransform = uvTransform,
			};
			_parameters.Value = paramsValue;

			_pixelShaderResources = [srcTexture.ShaderResource];
			_renderTargets = [dstTexture.RenderTarget];


			// Both formats follow the source: a half-float RGBA texture is labelled R16Unorm, and
			// anything else is labelled Argb32.
			var newFormat = srcTexture.Texture.Description.Format is Format.R16G16B16A16_Float
				? ImagePixelFormatEnum.R16Unorm
				: ImagePixelFormatEnum.Argb32;

			_inputFormat = new ImageFormat(
				newFormat,
				ColorRange.Full,
				ColorSpace.BT709
			);
			_outputFormat = new ImageFormat(
				newFormat,
				ColorRange.Full,
				ColorSpace.BT709
			);

			Output = dstTexture;
		}
	}

	private record struct Parameters
	{
		public Matrix UVTransform;
	}
}
