/*
 * Runs a single full-screen pixel-shader pass over a single-channel raw texture (R8_UNorm or
 * R16_UNorm) and passes the shader per-channel RGB gains, a shoulder, a strength and a first-red
 * position through one constant buffer bound to both stages. The calls have an order:
 * ConfigureFormat fixes the expected texture format, SetInputOutput checks that source and
 * destination match it and sizes the quad from the source, and SetParameters reads that size into
 * the buffer. InputFormat and OutputFormat report a GRAY8 or GRAY16 label derived from the
 * configured format.
 */
using System.Runtime.InteropServices;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using SharpDX;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;
using DxFormat = SharpDX.DXGI.Format;
using Vector2 = SharpDX.Vector2;
using Vector3 = SharpDX.Vector3;
namespace MelraLin.Video.Filtering.DirectX.Effects;

public sealed class ProcessRawWhiteBalance : EffectSinglePassDxShader, IEffectProcessor
{
	private const string ShaderResourceName = @"DirectX.Effects.ProcessRawWhiteBalance.hlsl";

	private readonly ShaderConstantBuffer<Params> _params;
	private bool _isDisposed;

	/// <summary>
	/// Starts at 8-bit, so 16-bit textures are rejected until ConfigureFormat selects R16_UNorm.
	/// </summary>
	private DxFormat _ioFormat = DxFormat.R8_UNorm;

	private ShaderResourceView[] _psSrvs = null!;
	private RenderTargetView[] _rtvs = null!;
	private VertexSystemFullScreenPosUv _vs = null!;

	public ProcessRawWhiteBalance(Ref<Device> device, IShaderCompiler shaderCompiler)
		: base(device, shaderCompiler,
			new ShaderSourceEmbeddedResource(ShaderResourceName, "PS"),
			new ShaderSourceEmbeddedResource(ShaderResourceName, "VS"),
			null, "vs_5_0", "ps_5_0", "cs_5_0")
	{
		// The buffer stays all zeros until SetParameters writes it.
		_params = new ShaderConstantBuffer<Params>(device.Value, new Params());

		PixelShaderConstantBuffers = [_params];
		VertexShaderConstantBuffers = [_params];

		// Point filtering returns exact stored texels without blending neighbours; all three axes
		// clamp.
		SamplerState = new SamplerState(
			device.Value,
			new SamplerStateDescription
			{
				Filter = Filter.MinMagMipPoint,
				AddressU = TextureAddressMode.Clamp,
				AddressV = TextureAddressMode.Clamp,
				AddressW = TextureAddressMode.Clamp
			});
	}

	// Configure I/O format based on pixel format.
	public void ConfigureFormat(ImagePixelFormatEnum inputPixelFormat)
	{
		// This format is forced to 16-bit; every other format is decided by
		// Requires16BitProcessing.
		if (inputPixelFormat == ImagePixelFormatEnum.GRAY16_ExifTwoByteSwap)
		{
			_ioFormat = DxFormat.R16_UNorm;
		}
		else
		{
			var needs16Bit = inputPixelFormat.Requires16BitProcessing();
			_ioFormat = needs16Bit ? DxFormat.R16_UNorm : DxFormat.R8_UNorm;
		}
	}

	/// <summary>
	/// Builds a new value on each read; any 16-bit configuration is reported as
	/// GRAY16_ExifTwoByteSwap, even when a different 16-bit pixel format selected it.
	/// </summary>
	public override ImageFormat InputFormat => new(
		_ioFormat == DxFormat.R16_UNorm ? ImagePixelFormatEnum.GRAY16_ExifTwoByteSwap : ImagePixelFormatEnum.GRAY8,
		MotionCatalyst.DomainModel.Video.ColorRange.PC,
		MotionCatalyst.DomainModel.Video.ColorSpace.AUTO
	);

	public override ImageFormat OutputFormat => InputFormat;

	public override IShaderBuffer[] PixelShaderConstantBuffers { get; }
	public override ShaderResourceView[] PixelShaderResources => _psSrvs;
	public override RenderTargetView[] RenderTargets => _rtvs;
	public override SamplerState? SamplerState { get; protected set; }
	public override IShaderBuffer[] VertexShaderConstantBuffers { get; }
	public override ShaderResourceView[]? VertexShaderResources => null;
	public override IVertexSystem VertexSystem => _vs;

	public override void Dispose()
	{
		if (_isDisposed)
		{
			return;
		}

		try
		{
			_vs?.Dispose();
			SamplerState?.Dispose();
			_params.Dispose();
		}
		finally
		{
			base.Dispose();
			_isDisposed = true;
		}
	}

	public void SetInputOutput(IEffectTexture src, IEffectTexture dst)
	{
		ArgumentNullException.ThrowIfNull(src);
		ArgumentNullException.ThrowIfNull(dst);

		// Validation runs before anything is changed, so a failing call leaves the previous quad
		// and bindings in place.
		ValidateTextureFormats(src, dst);

		Size textureSize = new(src.Texture.Description.Width, src.Texture.Description.Height);

		// Reuses the quad while the source keeps the same size.
		if (_vs is null || _vs.Size != textureSize)
		{
			_vs?.Dispose();
			_vs = new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes, textureSize);
		}

		_psSrvs = [src.ShaderResource];
		_rtvs = [dst.RenderTarget];
		Output = dst;
	}

	/// Set parameters; then call SetInputOutput (if not yet) or pass texture size so Size matches the actual raw.
	/// Size (Params.Size) must be the raw texture dimensions; pass sizeOverride or call SetInputOutput first.
	public void SetParameters(Vector2 firstRed, float gainR, float gainG, float gainB,
		float shoulder = 0f, float strength = 1f, Size? sizeOverride = null)
	{
		// Size comes from sizeOverride, else the quad's size, else the Output texture, else zero,
		// which throws; for example after SetInputOutput with a 4000x3000 source, Size is (4000,
		// 3000) and SizeInv is (0.00025, about 0.000333).
		var s = sizeOverride ?? (_vs?.Size
			?? (Output is { } o ? new Size(o.Texture.Description.Width, o.Texture.Description.Height) : default(Size)));
		if (s.Width == 0 || s.Height == 0)
		{
			throw new InvalidOperationException("ProcessRawWhiteBalance: Call SetInputOutput (or provide sizeOverride) before SetParameters. Size cannot be zero.");
		}
		// A negative shoulder becomes 0 and strength is clamped to 0..1, so 1.5 is stored as 1.
		_params.Value = new Params
		{
			Size = new Vector2(s.Width, s.Height),
			SizeInv = new Vector2(1f / s.Width, 1f / s.Height),
			GainsRgb = new Vector3(gainR, gainG, gainB),
			Shoulder = Math.Max(0f, shoulder),
			FirstRed = firstRed,
			Strength = Math.Clamp(strength, 0f, 1f),
			_Pad = 0f,
		};
	}

	private void ValidateTextureFormats(IEffectTexture src, IEffectTexture dst)
	{
		// Three checks in turn: source and destination formats must be equal, the format must be
		// R8_UNorm or R16_UNorm, and it must match the format set by ConfigureFormat.
		var srcFmt = src.Texture.Description.Format;
		var dstFmt = dst.Texture.Description.Format;

		if (srcFmt != dstFmt)
		{
			throw new ArgumentException($"RawWB: Source and destination formats must match for processing (got {srcFmt} → {dstFmt})");
		}

		if (srcFmt != DxFormat.R8_UNorm && srcFmt != DxFormat.R16_UNorm)
		{
			throw new ArgumentException($"RawWB: Unsupported raw format {srcFmt} (expected R8_UNorm or R16_UNorm)");
		}

		if (_ioFormat != srcFmt)
		{
			throw new InvalidOperationException($"Pipeline built for {_ioFormat} but received {srcFmt}. " +"ConfigureFormat() must be called before BuildChain.");
		}
	}

	/// <summary>
	/// Twelve floats fill 48 bytes as three 16-byte rows: Size and SizeInv; GainsRgb and Shoulder;
	/// FirstRed, Strength and _Pad.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 48)]
	public struct Params : IEquatable<Params>
	{
		public Vector2 Size;
		public Vector2 SizeInv;
		public Vector3 GainsRgb;
		public float Shoulder;
		public Vector2 FirstRed;
		public float Strength;
		public float _Pad;

		public bool Equals(Params other)
		{
			// _Pad is left out of equality and of GetHashCode, so two values that differ only in
			// padding compare equal.
			return Size.Equals(other.Size) && SizeInv.Equals(other.SizeInv) && GainsRgb.Equals(other.GainsRgb) && Shoulder.Equals(other.Shoulder) && FirstRed.Equals(other.FirstRed) && Strength.Equals(other.Strength);
		}

		public override bool Equals(object? obj)
		{
			return obj is Params other && Equals(other);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(Size, SizeInv, GainsRgb, Shoulder, FirstRed, Strength);
		}
	}
}
