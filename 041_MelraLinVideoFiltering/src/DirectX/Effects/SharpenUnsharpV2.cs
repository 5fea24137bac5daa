/*
 * Builds an edge-aware unsharp sharpen by chaining a Blur and an EdgeAwareUnsharpV2 through one
 * temporary texture that copies the source description. The tuning properties, presets and
 * resolution-normalized strength all forward to the edge-aware stage, so the blur is tuned only
 * through Taps. SetInputOutput configures the blur first and then the edge-aware stage. That stage
 * reads the source and the temporary texture and writes the destination.
 */
using System;
using System.Threading;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using TelnoRen.Utilities.Ref;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;

namespace MelraLin.Video.Filtering.DirectX.Effects;

/// <summary>
/// 従来の高度なシャープネスの合成シャープネスエフェクト。
/// </summary>
internal sealed class SharpenUnsharpV2 : IEffectCombined
{
	// 中間結果用のテンポラリーテクスチャ
	private EffectTexture _tempTexture;

	// デバイス
	private readonly TelnoRen.Utilities.Ref.Ref<SharpDX.Direct3D11.Device> _device;

	// ぼかしエフェクト
	private Blur _blur;

	// エッジ適応アンシャープエフェクト
	private readonly EdgeAwareUnsharpV2 _edgeAwareUnsharp;

	// シェーダーコンパイラ
	private readonly IShaderCompiler _shaderCompiler;
	
	// 破棄済みフラグ
	private bool _isDisposed;

	/// <summary>
	/// Serializes SetInputOutput, blur replacement in Taps and Dispose.
	/// </summary>
	private readonly Lock _syncRoot = new();

	/// <summary>
	/// 従来の高度なシャープネスの合成シャープネスエフェクト。
	/// </summary>
	/// <param name="device">デバイス</param>
	/// <param name="shaderCompiler">シェーダーコンパイラ</param>
	public SharpenUnsharpV2(Ref<SharpDX.Direct3D11.Device> device, IShaderCompiler shaderCompiler)
	{
		_device = device;
		_shaderCompiler = shaderCompiler;
		// Starts with 13 for both tap values; each sub-effect receives its own shared device
		// reference.
		_blur = new Blur(device.Share(), shaderCompiler, 13, 13);
		_edgeAwareUnsharp = new EdgeAwareUnsharpV2(device.Share(), shaderCompiler);
		// The blur stays at index 0 so Taps can swap it in place.
		SubEffects = [_blur, _edgeAwareUnsharp];
	}

	public IEffectTexture Output { get; private set; }

	public float Sharpness
	{
		get => _edgeAwareUnsharp.Sharpness;
		set => _edgeAwareUnsharp.Sharpness = value;
	}
	
	public float EdgeStop
	{
		get => _edgeAwareUnsharp.EdgeStop;
		set => _edgeAwareUnsharp.EdgeStop = value;
	}
	
	public float HaloClamp
	{
		get => _edgeAwareUnsharp.HaloClamp;
		set => _edgeAwareUnsharp.HaloClamp = value;
	}

	/// <summary>
	/// ノイズ抑制レベル（σ）。
	/// </summary>
	public float NoiseSigma
	{
		get => _edgeAwareUnsharp.NoiseSigma;
		set => _edgeAwareUnsharp.NoiseSigma = value;
	}

	/// <summary>
	/// 彩度ガード強度。
	/// </summary>
	public float SaturationGuard
	{
		get => _edgeAwareUnsharp.SaturationGuard;
		set => _edgeAwareUnsharp.SaturationGuard = value;
	}

	/// <summary>
	/// プロファイルプリセットを適用。
	/// </summary>
	public void ApplyPreset(SharpenProfile profile)
	{
		// Forwarded unchanged; the edge-aware stage alone maps the profile to its settings.
		_edgeAwareUnsharp.ApplyPreset(profile);
	}

	/// <summary>
	/// 解像度で正規化されたストレングスを設定。
	/// </summary>
	public void SetNormalizedStrength(float baseSharp1080p, int width, int height)
	{
		// Only the edge-aware stage is scaled; the blur's taps stay as they are for every
		// resolution.
		_edgeAwareUnsharp.SetNormalizedStrength(baseSharp1080p, width, height);
	}

	public IEffect[] SubEffects { get; }

	public (int tap1, int tap2) Taps
	{
		get => _blur.Taps;
		set
		{
			// Taps are clamped to 3..21 here, so (25, 2) builds a blur with (21, 3). The
			// comparison runs before the lock is taken. The new blur has no textures bound until
			// SetInputOutput runs again.
			if (!_blur.Taps.Equals(value))
			{
				using (_syncRoot.EnterScope())
				{
					_blur.Dispose();
					_blur = new Blur(_device.Share(), _shaderCompiler, value.tap1.Clamp(3, 21), value.tap2.Clamp(3, 21));
					SubEffects[0] = _blur;
				}
			}
		}
	}

	public Size GetOutputSize(Size inputSize)
	{
		return inputSize;
	}

	private ImageFormat _inputFormat = new(ImagePixelFormatEnum.YCbCr16BitPerComponent, ColorRange.Full, ColorSpace.Bt709);
	public ImageFormat InputFormat => _inputFormat;

	private ImageFormat _outputFormat = new(ImagePixelFormatEnum.YCbCr16BitPerComponent, ColorRange.Full, ColorSpace.Bt709);
	public ImageFormat OutputFormat => _outputFormat;

	public void SetInputOutput(IEffectTexture srcTexture, IEffectTexture dstTexture)
	{
		ArgumentNullException.ThrowIfNull(srcTexture);
		ArgumentNullException.ThrowIfNull(dstTexture);

		using (_syncRoot.EnterScope())
		{
			// Recreated only when the source description changes, so frames of the same size and
			// format reuse the temporary texture.
			if (_tempTexture == null || !_tempTexture.Texture.Description.Equals(srcTexture.Texture.Description))
			{
				// Just in case(59.25-)
				_tempTexture?.Dispose();

				_tempTexture = new EffectTexture(
					_device.Share(),
					srcTexture.Texture.Description,
					true,
					null,
					default(SharpDX.Direct3D11.RenderTargetViewDescription),
					true
				);
			}

			// The blur must be configured before the edge-aware stage, and both are given the same
			// temporary texture.
			_blur.SetInputOutput(srcTexture, dstTexture, _tempTexture);

			_edgeAwareUnsharp.SetInputOutput(srcTexture, _tempTexture, dstTexture);

			// A half-float RGBA source is reported as YUV 16-bit and any other format as YCbCr
			// 16-bit.
			var fmt = srcTexture.Texture.Description.Format == SharpDX.DXGI.Format.R16G16B16A16_Float
				? ImagePixelFormatEnum.YUV16bitPerComponent
				: ImagePixelFormatEnum.YCbCr16BitPerComponent;
			_inputFormat = new ImageFormat(fmt, ColorRange.Full, ColorSpace.Bt709);
			_outputFormat = new ImageFormat(fmt, ColorRange.Full, ColorSpace.Bt709);
			Output = dstTexture;
		}
	}

	public void Dispose()
	{
		using Lock.Scope _ = _syncRoot.EnterScope();
		if (_isDisposed)
		{
			return;
		}

		try
		{
			_blur?.Dispose();
			_edgeAwareUnsharp.Dispose();
			_tempTexture?.Dispose();
		}
		finally
		{
			// The device reference from the constructor is owned here and released last, even if a
			// sub-effect disposal throws.
			_device.Dispose();
			_isDisposed = true;
		}
	}
}
