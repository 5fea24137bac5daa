/*
 * Demosaics a single-channel Bayer frame into full-range BT.601 RGB on the GPU in one full-screen
 * pixel-shader pass, using the DLMMSE shader held as an embedded resource. The constructor fixes
 * the input texture layout and fills one constant buffer that both the vertex and pixel shaders
 * read. SetInputOutput must run before drawing. It supplies the shader resource, render target and
 * vertex system that the overridden properties return with null-forgiving access, and it sets the
 * reported output format from the destination texture.
 */
namespace MelraLin.Video.Filtering.DirectX.Convert;

using System.ComponentModel;
using System.Runtime.InteropServices;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.Filtering.DirectX.Extensions;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using TelnoRen.Utilities.Ref;
using Vector2 = SharpDX.Vector2;
using Device = SharpDX.Direct3D11.Device;

public sealed class ConvertBayerDemosaicDlmmse :
		EffectSinglePassDxShader,
		IConvert 
{
	/// <summary>
	/// Both the PS and VS entry points are compiled from this one embedded source.
	/// </summary>
	private const string ResourceName = "DirectX.Convert.ConvertBayerDemosaicDlmmse.hlsl";
	private readonly ImageMediaType _inputMediaType;
	private readonly ShaderConstantBuffer<DlmmseInfo> _dlmmseInfo;
	/// <summary>
	/// Point filtering keeps each fetched texel a single raw sensor sample. Clamp repeats the edge
	/// texel when a neighbour lookup falls outside the frame.
	/// </summary>
	private readonly SamplerStateDescription _samplerStateDescription = new()
	{
		Filter = Filter.MinMagMipPoint,
		AddressU = TextureAddressMode.Clamp,
		AddressV = TextureAddressMode.Clamp,
		AddressW = TextureAddressMode.Clamp,
		ComparisonFunction = Comparison.Never,
		MinimumLod = 0,
		MaximumLod = float.MaxValue
	};
	private RenderTargetView[]? _renderTargets;
	private VertexSystemFullScreenPosUv? _vertexSystem;
	private ShaderResourceView[]? _pixelShaderResources;
	private bool _isDisposed;

	/// <summary>
	/// This is only the starting value; SetInputOutput replaces it with RGB24 or RGB48 depending on
	/// the destination texture.
	/// </summary>
	private ImageFormat _outputFormat = new ImageFormat(
		ImagePixelFormatEnum.RGB24,
		MotionCatalyst.DomainModel.Video.ColorRange.Full,
		MotionCatalyst.DomainModel.Video.ColorSpace.BT601);

	public ConvertBayerDemosaicDlmmse(
		Ref<Device> device,
		ImageMediaType inputMediaType,
		IShaderCompiler shaderCompiler)
		: base(
			device,
			shaderCompiler,
			new ShaderSourceEmbeddedResource(ResourceName, "PS"),
			new ShaderSourceEmbeddedResource(ResourceName, "VS"),
			null,
			"vs_5_0",
			"ps_5_0",
			"cs_5_0")
	{
		ArgumentNullException.ThrowIfNull(inputMediaType);
		_inputMediaType = inputMediaType;
		var pixelFormat = _inputMediaType.ImageFormat.PixelFormat;
		// Samples wider than 8 bits go into a 16-bit normalized texture. For example, a 12-bit
		// Bayer format gives R16_UNorm and an 8-bit one gives R8_UNorm.
		var dxFormat = pixelFormat.GetBayerBitsPerPixel() > 8
			? Format.R16_UNorm
			: Format.R8_UNorm;
		// Construction fails early if the device cannot create or sample a 2D texture in the
		// chosen format.
		device.Value.AssertSupportsFormat(
			dxFormat,
			FormatSupport.Texture2D,
			FormatSupport.ShaderSample);
		var inputDescription = CreateDescription(dxFormat, inputMediaType.Size.Width, inputMediaType.Size.Height);
		InputTextureConfig = [inputDescription];

		var bayerMode = BayerPatternHelper.GetBayerMode(inputMediaType.ImageFormat.PixelFormat);
		var dlmmseInfo = new DlmmseInfo
		{
			Size = new Vector2(inputDescription.Width, inputDescription.Height),
			SizeInv = new Vector2(1f / inputDescription.Width, 1f / inputDescription.Height),
			BayerMode = bayerMode,
			_Pad0 = 0,
			NoiseVarChroma = MathF.Pow(1f / 340f, 2),
			RiStrength = 1f,
			KMin = 0.05f,
			ClampOut = 1f,
			BitDepthScale = inputMediaType.ImageFormat.PixelFormat.GetBitDepthNormalizationScale()
		};
		_dlmmseInfo = new ShaderConstantBuffer<DlmmseInfo>(device.Value, dlmmseInfo);

		// One buffer instance is bound to both stages, so the vertex and pixel shaders see
		// identical values.
		IShaderBuffer[] constants = [_dlmmseInfo];
		VertexShaderConstantBuffers = constants;
		PixelShaderConstantBuffers = constants;
		SamplerState = new SamplerState(device.Value, _samplerStateDescription);
	}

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
	public override ShaderResourceView[]? VertexShaderResources => null;
	public override IVertexSystem VertexSystem => _vertexSystem!;

	public void SetInputOutput(IEffectTexture srcTexture, IEffectTexture dstTexture)
	{
		ArgumentNullException.ThrowIfNull(srcTexture);
		ArgumentNullException.ThrowIfNull(dstTexture);
		// A half-float RGBA destination is reported as RGB48, and any other destination format as
		// RGB24.
		var format = dstTexture.Texture.Description.Format == Format.R16G16B16A16_Float
			? ImagePixelFormatEnum.RGB48
			: ImagePixelFormatEnum.RGB24;
		_outputFormat = new ImageFormat(format, MotionCatalyst.DomainModel.Video.ColorRange.Full, MotionCatalyst.DomainModel.Video.ColorSpace.BT601);
		var size = new Size(
			srcTexture.Texture.Description.Width,
			srcTexture.Texture.Description.Height);
		// The full-screen quad is rebuilt only when the source size changes, so same-size calls
		// keep the existing vertex system. The old one is disposed before it is replaced.
		if (_vertexSystem == default || _vertexSystem.Size != size)
		{
			_vertexSystem?.Dispose();
			_vertexSystem = new VertexSystemFullScreenPosUv(Device.Value, this.VertexShaderBytes!, size, false, false);
		}

		_pixelShaderResources = [srcTexture.ShaderResource];
		_renderTargets = [dstTexture.RenderTarget];
		Output = dstTexture;
	}

	public override void Dispose()
	{
		// Repeated calls return at once, so resources are released only once.
		if (_isDisposed) return;
		// The finally block still runs base disposal and sets the flag even if one of these
		// disposals throws.
		try
		{
			_vertexSystem?.Dispose();
			SamplerState?.Dispose();
			_dlmmseInfo.Dispose();
		}
		finally
		{
			base.Dispose();
			_isDisposed = true;
		}
	}

	/// <summary>
	/// Describes a single-mip, single-slice, non-multisampled texture with GPU-only access and the
	/// Shared option flag.
	/// </summary>
	private static Texture2DDescription CreateDescription(
		Format format,
		int width,
		int height,
		BindFlags bindFlags = BindFlags.ShaderResource)
		=> new()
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

	/// <summary>
	/// The field sizes add up to exactly 64 bytes, or four 16-byte registers: two Vector2 (16), two
	/// uint (8), five floats (20) and five pad floats (20).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 64)]
	public struct DlmmseInfo : IEquatable<DlmmseInfo>
	{
		public Vector2 Size;
		public Vector2 SizeInv;
		public uint BayerMode;
		public uint _Pad0;
		public float NoiseVarChroma;
		public float RiStrength;
		public float KMin;
		public float ClampOut;
		public float BitDepthScale;
		public float _Pad2, _Pad3, _Pad4, _Pad5, _Pad6; // 16-byte alignment

		/// <summary>
		/// Padding fields are left out, so two values that differ only in padding compare equal.
		/// </summary>
		public bool Equals(DlmmseInfo other) => Size.Equals(other.Size)
			&& SizeInv.Equals(other.SizeInv)
			&& BayerMode == other.BayerMode
			&& NoiseVarChroma.Equals(other.NoiseVarChroma)
			&& RiStrength.Equals(other.RiStrength)
			&& KMin.Equals(other.KMin)
			&& ClampOut.Equals(other.ClampOut)
			&& BitDepthScale.Equals(other.BitDepthScale);

		public override bool Equals(object? obj) => obj is DlmmseInfo other && Equals(other);

		/// <summary>
		/// Hashes the same eight fields that Equals compares, so equal values give equal hashes.
		/// </summary>
		public override int GetHashCode() => HashCode.Combine(
			HashCode.Combine(Size, SizeInv, BayerMode, NoiseVarChroma), RiStrength, KMin, ClampOut, BitDepthScale);
	}
}
