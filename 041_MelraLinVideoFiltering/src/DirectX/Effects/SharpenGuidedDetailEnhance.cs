/*
 * Sharpens a 16-bit frame in one full-screen pixel-shader pass driven by two constant buffers: one
 * holds the texel size and one holds the sharpening settings. The constructor builds the vertex
 * and pixel entry points from one embedded HLSL resource. It binds the environment buffer to both
 * stages and the settings buffer to the pixel stage. SetInputOutput must run before rendering: it
 * binds the source and destination views and writes the reciprocal pixel size. When auto
 * compensation is on, it also rewrites radius and epsilon from a stored 1080p baseline, which the
 * public setters reset through a shared flag.
 */
using System; // Exception, ArgumentNullException
using System.Linq;
using SharpDX; // Vector2
using SharpDX.Mathematics.Interop;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11; // Buffer, DeviceContext, Device, ...
using SharpDX.Direct3D;

using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using SharpDX.DXGI;

using MelraLin.Utils.Types;
using MelraLin.Video.Core; // ImageFormat, ImagePixelFormatEnum など
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using TelnoRen.Utilities.Ref;
using Vector2 = SharpDX.Vector2;
using Vector3 = SharpDX.Vector3;

namespace MelraLin.Video.Filtering.DirectX.Effects;

/// <summary>
/// ガイド付き（ソース依存フィルタ）Detail Enhance シャープネス
/// - YCbCr で Y のみ処理
/// - Y を guideとして、I0/I1（自分自身）をガイドにした self-guided 近似
///   implement: mean_** の separable-approx（箱で近似せず、ここでは4回の box blur を合成）
/// - 空間的に **一貫した** ゲインを線形合成 → 連続/なめらか
/// - 利得は SaturationGuard 以下の領域のみ
/// 参考: "Guided Filter" (He et al.), "Fast Self-Guided Filter"
/// </summary>
internal sealed class SharpenGuidedDetailEnhance : EffectSinglePassDxShader, IEffectSimple
{
	private const string ShaderResourceName = "DirectX.Effects.SharpenGuidedDetailEnhance.hlsl";

	/// <summary>
	/// Reciprocal texture size, read by both the vertex and the pixel shader at b0.
	/// </summary>
	private readonly ShaderConstantBuffer<EnvParams> _env;
	/// <summary>
	/// Sharpening settings for pixel-shader slot b1; the public setters and the compensation step
	/// each replace the whole struct.
	/// </summary>
	private readonly ShaderConstantBuffer<GuidedParams> _params;

	private ImageFormat _inputFormat;
	private ImageFormat _outputFormat;
	private bool _isDisposed;
	private ShaderResourceView[] _pixelShaderResources;
	private RenderTargetView[] _renderTargets;
	private VertexSystemFullScreenPosUv _vertexSystem;

	/// <summary>
	/// Linear filtering with clamp addressing makes samples past the frame edge repeat the edge
	/// pixels instead of wrapping to the opposite side.
	/// </summary>
	private readonly SamplerStateDescription _samplerStateDescription = new SamplerStateDescription
	{
		Filter = Filter.MinMagMipLinear,
		AddressU = TextureAddressMode.Clamp,
		AddressV = TextureAddressMode.Clamp,
		AddressW = TextureAddressMode.Clamp,
		BorderColor = (RawColor4)SharpDX.Color.Red,
		ComparisonFunction = Comparison.Never,
		MinimumLod = 0f,
		MaximumLod = float.MaxValue
	};

	// ===== ctor =====
	public SharpenGuidedDetailEnhance(Ref<SharpDX.Direct3D11.Device> device, IShaderCompiler shaderCompiler)
		: base(device, shaderCompiler,
			new PixelShaderSourceEmbeddedResource(ShaderResourceName, "PS"),
			new VertexShaderSourceEmbeddedResource(ShaderResourceName, "VS"),
			null, "vs_5_0", "ps_5_0", "cs_5_0")
	{
		_env = new ShaderConstantBuffer<EnvParams>(device.Value, new EnvParams());
		_params = new ShaderConstantBuffer<GuidedParams>(device.Value, GuidedParams.Default());

		SamplerState = new SamplerState(device.Value, _samplerStateDescription);

		// Array order follows the register layout listed below: index 0 feeds b0 and index 1 feeds
		// b1, so swapping them would hand the shader the wrong struct.
		PixelShaderConstantBuffers = [_env, _params];
		VertexShaderConstantBuffers = [_env];

		// 入出力フォーマット（他エフェクトに合わせて YCbCr16bit 想定）
		_inputFormat = new ImageFormat(ImagePixelFormatEnum.YCbCr16BitPerComponent, ColorRange.Full, ColorSpace.Bt709);
		_outputFormat = new ImageFormat(ImagePixelFormatEnum.YCbCr16BitPerComponent, ColorRange.Full, ColorSpace.Bt709);
	}

	// ===== リソース =====
	// Pixel: t0=SrcTex, s0=Samp, b0=Env, b1=Guided
	// Vertex: b0=Env
	public override IShaderBuffer[] PixelShaderConstantBuffers { get; }
	public override IShaderBuffer[] VertexShaderConstantBuffers { get; }

	public override ShaderResourceView[] VertexShaderResources => null;
	public override ShaderResourceView[] PixelShaderResources => _pixelShaderResources;
	public override RenderTargetView[] RenderTargets => _renderTargets;
	public override SamplerState SamplerState { get; protected set; }
	public override IVertexSystem VertexSystem => _vertexSystem;

	public override ImageFormat InputFormat => _inputFormat;
	public override ImageFormat OutputFormat => _outputFormat;

	// ===== Auto Resolution Compensation =====
	private bool _autoResolutionCompensation = true;
	private bool _hasBaseline = false;
	/// <summary>
	/// Values treated as 1080p settings; compensation always starts from this copy, so repeated
	/// SetInputOutput calls don't compound the scaling.
	/// </summary>
	private GuidedParams _baseline1080p;
	/// <summary>
	/// Raised by every public parameter setter, including the one SetNormalizedStrength calls, and
	/// cleared once SetInputOutput adopts the current values as the new baseline.
	/// </summary>
	private bool _parametersSetExternally = false;

	/// <summary>
	/// 解像度に応じて最適なシャープネス設定を自動調整するかどうか
	/// 1080pの値を基準に、現在の解像度に応じて線形比例でスケーリング
	/// </summary>
	public bool AutoResolutionCompensation
	{
		get => _autoResolutionCompensation;
		set => _autoResolutionCompensation = value;
	}

	/// <summary>
	/// 1080p相当の基準パラメータを再計算
	/// 外部から直接プロパティを変更した場合に呼び出す
	/// </summary>
	public void CalibrateResolutionBaseline()
	{
		// Copies the whole current parameter set, so radius and epsilon values written by an
		// earlier compensation become part of the baseline.
		_baseline1080p = _params.Value;
		_hasBaseline = true;
	}

	// ===== 公開パラメータ =====
	public float Strength { get => _params.Value.Strength; set { _parametersSetExternally = true; var p = _params.Value; p.Strength = value; _params.Value = p; } }
	/// <summary>
	/// A manual radius is limited to 1..16, e.g. 20 becomes 16, while the compensation step may
	/// later write values up to 32.
	/// </summary>
	public int Radius { get => _params.Value.Radius; set { _parametersSetExternally = true; var p = _params.Value; p.Radius = Math.Max(1, Math.Min(16, value)); _params.Value = p; } }
	/// <summary>
	/// The 1e-6 floor keeps epsilon above zero.
	/// </summary>
	public float Epsilon { get => _params.Value.Epsilon; set { _parametersSetExternally = true; var p = _params.Value; p.Epsilon = Math.Max(1e-6f, value); _params.Value = p; } }
	public float SaturationGuard { get => _params.Value.SatProtect; set { _parametersSetExternally = true; var p = _params.Value; p.SatProtect = Math.Clamp(value, 0f, 1f); _params.Value = p; } }
	public float NoiseSigma { get => _params.Value.NoiseSigma; set { _parametersSetExternally = true; var p = _params.Value; p.NoiseSigma = Math.Max(0f, value); _params.Value = p; } }

	/// <summary>
	/// 解像度正規化済みパラメータを設定
	/// </summary>
	public void SetNormalizedStrength(float baseStrength1080p, int width, int height)
	{
		// Scales by the square root of the pixel-count ratio: 3840x2160 gives sqrt(4) = 2, so a
		// base of 0.5 becomes 1.0. The Strength setter raises the external flag, so with
		// compensation on, the next SetInputOutput adopts this value as baseline and passes it
		// through unchanged.
		float scale = MathF.Sqrt((width * height) / (1920f * 1080f));
		Strength = baseStrength1080p * scale;
	}

	public override void Dispose()
	{
		if (_isDisposed) return;
		// The finally block runs the base disposal and sets the flag even if releasing a member
		// throws, so a second call returns at once.
		try
		{
			SamplerState?.Dispose();
			_vertexSystem?.Dispose();
			_env.Dispose();
			_params.Dispose();
		}
		finally
		{
			base.Dispose();
			_isDisposed = true;
		}
	}

	/// <summary>
	/// 入出力設定
	/// </summary>
	public void SetInputOutput(IEffectTexture srcTexture, IEffectTexture dstTexture)
	{
		ArgumentNullException.ThrowIfNull(srcTexture);
		ArgumentNullException.ThrowIfNull(dstTexture);

		// VS 作成
		var dim = new Size(srcTexture.Texture.Description.Width, srcTexture.Texture.Description.Height);
		// The full-screen quad is rebuilt only when the source size changes, and the old one is
		// released first.
		if (_vertexSystem == null || _vertexSystem.Size != (SizeF)dim)
		{
			_vertexSystem?.Dispose();
			_vertexSystem = new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes, (SizeF)dim, false, false);
		}

		_pixelShaderResources = new[] { srcTexture.ShaderResource };
		_renderTargets = new[] { dstTexture.RenderTarget };

		int w = srcTexture.Texture.Description.Width;
		int h = srcTexture.Texture.Description.Height;

		// The reciprocal gives the shader a one-texel step in UV units, e.g. 1/1920 horizontally
		// for a 1920-wide source.
		_env.Value = new EnvParams { PixelSize = new Vector2(1f / w, 1f / h) };

		// ★ Auto Resolution Compensation：ユーザー設定の尊重を追加
		if (_autoResolutionCompensation)
		{
			// ★★★ ユーザーによって直接設定された場合は基準値を再キャリブレーション
			if (_parametersSetExternally)
			{
				_baseline1080p = _params.Value;
				_hasBaseline = true;
				_parametersSetExternally = false;
			}
			// 基準パラメータを初期化（1080pを基準とする）
			if (!_hasBaseline)
			{
				// ユーザーが変更した値を基準とする
				_baseline1080p = _params.Value;
				_hasBaseline = true;
			}
			
			// Area-Aware補正係数を計算（統一された式）
			float ri = MathF.Min(w / 1920f, h / 1080f); // min(W/W0, H/H0)
			float sizeRatio = MathF.Max(ri, 0.6f);      // Radius調整用のクリップ

			// ① ユーザー値を基準に適応補正を適用
			var adaptiveParams = _baseline1080p;
			
			// Radiusの適応補正
			int baseRadius = _baseline1080p.Radius;
			// With the default baseline radius 6, 4K gives 12, 720p gives 4 and 640x480 gives
			// round(3.6) = 4. The 3..32 clamp then applies, so a baseline radius of 1 becomes 3.
			int newRadius = (int)MathF.Round(baseRadius * sizeRatio);
			int clampedRadius = Math.Clamp(newRadius, 3, 32);
			adaptiveParams.Radius = clampedRadius;

			// ② 強度スケーリングを無効化（解像度ごとに強度が変わらないように）
			adaptiveParams.Strength = _baseline1080p.Strength; // スケーリングを無効化

			// ③ Epsilon補正：強度・サンプル数の補正
			float k = 1.0f;                             // 強度は常に不変
			
			// ★ Area-Awareなサンプル補正：L*L / (L0*L0) = (2R+1)^2 / (2R0+1)^2
			int baseR = baseRadius;             // 1080p時のR（元の値）
			int nowR = adaptiveParams.Radius;     // 現在のR（Radius調整後）
			int L0 = 2 * baseR + 1;           // 1080p時の窓サイズ（元のR）
			int L = 2 * nowR + 1;             // 現在の窓サイズ（Radius調整後）
			// s is the window-area ratio capped at 1, so only a smaller window lowers epsilon. At
			// 720p, L0 = 13 and L = 9 give 81/169 ≈ 0.48, so 1e-3 becomes about 4.8e-4. At 4K,
			// 625/169 caps to 1.
			float s = MathF.Min(1.0f, (float)(L * L) / (L0 * L0)); // サンプル数増を相殺するやわらかいクリップ
			
			// With k fixed at 1, only s changes epsilon; the floor matches the Epsilon setter.
			adaptiveParams.Epsilon = Math.Max(1e-6f,
				_baseline1080p.Epsilon * (k * k) * s);

			// Written straight to the buffer instead of through the setters, so the external flag
			// stays down and the baseline survives to the next call.
			_params.Value = adaptiveParams;
		}

		// A half-float RGBA source is reported as YUV 16-bit and any other format as YCbCr 16-bit;
		// input and output always get the same format.
		_inputFormat = srcTexture.Texture.Description.Format == Format.R16G16B16A16_Float
			? new ImageFormat(ImagePixelFormatEnum.YUV16bitPerComponent, ColorRange.Full, ColorSpace.Bt709)
			: new ImageFormat(ImagePixelFormatEnum.YCbCr16BitPerComponent, ColorRange.Full, ColorSpace.Bt709);

		_outputFormat = srcTexture.Texture.Description.Format == Format.R16G16B16A16_Float
			? new ImageFormat(ImagePixelFormatEnum.YUV16bitPerComponent, ColorRange.Full, ColorSpace.Bt709)
			: new ImageFormat(ImagePixelFormatEnum.YCbCr16BitPerComponent, ColorRange.Full, ColorSpace.Bt709);

		Output = dstTexture;
	}


	/// <summary>
	/// Mirrors b0; the unused Vector2 pads it to 16 bytes, the size unit of Direct3D 11 constant
	/// buffers. Equality ignores the padding.
	/// </summary>
	struct EnvParams : IEquatable<EnvParams>
	{
		public Vector2 PixelSize;
		private Vector2 _unused;
		public bool Equals(EnvParams other) => PixelSize.Equals(other.PixelSize);
		public override bool Equals(object obj) => obj is EnvParams p && Equals(p);
		public override int GetHashCode() => PixelSize.GetHashCode();
	}

	/// <summary>
	/// Mirrors b1: five 4-byte fields plus a 12-byte pad make 32 bytes, and field order sets the
	/// layout the shader reads.
	/// </summary>
	struct GuidedParams : IEquatable<GuidedParams>
	{
		public float Strength;     // 全体強度
		public int Radius;       // ボックス半径（2D近似に利用）
		public float Epsilon;      // 正則化（ノイズ増幅抑制）
		public float SatProtect;   // 彩度ガード（0〜1）
		public float NoiseSigma;
		private Vector3 _pad;

		/// <summary>
		/// Used at construction, so these values become the baseline unless a setter changes them
		/// before the first SetInputOutput.
		/// </summary>
		public static GuidedParams Default() => new GuidedParams
		{
			Strength = 1.0f,
			Radius = 6,
			Epsilon = 1e-3f,
			SatProtect = 0.15f,
			NoiseSigma = 0.01f
		};

		public bool Equals(GuidedParams other)
			=> Strength.Equals(other.Strength)
			   && Radius.Equals(other.Radius)
			   && Epsilon.Equals(other.Epsilon)
			   && SatProtect.Equals(other.SatProtect)
			   && NoiseSigma.Equals(other.NoiseSigma);

		public override bool Equals(object obj) => obj is GuidedParams p && Equals(p);

		public override int GetHashCode()
		{
			unchecked
			{
				// Combines the fields by multiply-by-397 and XOR inside unchecked, so overflow
				// wraps instead of throwing.
				int hc = Strength.GetHashCode();
				hc = (hc * 397) ^ Radius;
				hc = (hc * 397) ^ Epsilon.GetHashCode();
				hc = (hc * 397) ^ SatProtect.GetHashCode();
				hc = (hc * 397) ^ NoiseSigma.GetHashCode();
				return hc;
			}
		}
	}
}
