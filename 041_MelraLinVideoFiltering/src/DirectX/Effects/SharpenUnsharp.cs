/*
 * Builds an unsharp-mask sharpen from a Blur and a Mask that share one temporary texture with the
 * source's description. SetInputOutput configures the blur first and then the mask. The mask reads
 * the source and the temporary texture and writes the destination. One lock serializes rebinding,
 * blur replacement in Taps and disposal, since each of these replaces or releases shared textures
 * or sub-effects.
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
/// 高度なシャープネスの合成シャープネスエフェクト
/// </summary>
internal sealed class SharpenUnsharp : IEffectCombined
{
	// 中間結果用のテンポラリーテクスチャ
	private EffectTexture _tempTexture;

	// デバイス
	private readonly TelnoRen.Utilities.Ref.Ref<SharpDX.Direct3D11.Device> _device;

	// ぼかしエフェクト
	private Blur _blur;

	// ガウス信号に対して、マスクすることで足りない中域の輪郭を鮮明にする
	private readonly Mask _mask;

	// シェーダーコンパイラ
	private readonly IShaderCompiler _shaderCompiler;

	// 破棄済みフラグ
	private bool _isDisposed;

	private readonly Lock _syncRoot = new();

	/// <summary>
	/// 高度なシャープネスの合成シャープネスエフェクト
	/// </summary>
	/// <param name="device">デバイス</param>
	/// <param name="shaderCompiler">シェーダーコンパイラ</param>
	public SharpenUnsharp(Ref<SharpDX.Direct3D11.Device> device, IShaderCompiler shaderCompiler)
	{
		_device = device;
		_shaderCompiler = shaderCompiler;
		// Each sub-effect gets its own shared device reference; the first blur uses 13 for both
		// tap values.
		_blur = new Blur(device.Share(), shaderCompiler, 13, 13);
		_mask = new Mask(device.Share(), shaderCompiler);
		// Index 0 holds the blur, which Taps relies on when it replaces that slot.
		SubEffects = [_blur, _mask];
	}

	public IEffectTexture Output { get; private set; }

	public float Sharpness
	{
		get => _mask.Sharpness;
		set => _mask.Sharpness = value;
	}

	public IEffect[] SubEffects { get; }

	public (int tap1, int tap2) Taps
	{
		get => _blur.Taps;
		set
		{
			// Equal taps skip the rebuild. Out-of-range values are clamped to 3..13, so (1, 20)
			// builds a blur with (3, 13). The replacement has no textures bound until
			// SetInputOutput runs again.
			if (!_blur.Taps.Equals(value))
			{
				using (_syncRoot.EnterScope())
				{
					_blur.Dispose();
					_blur = new Blur(_device.Share(), _shaderCompiler, value.tap1.Clamp(3, 13), value.tap2.Clamp(3, 13));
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
			// The temporary texture is recreated only when the source description changes, so
			// frames of the same size and format reuse it.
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

			// The blur is configured before the mask, and both are given the same temporary
			// texture.
			_blur.SetInputOutput(srcTexture, dstTexture, _tempTexture);

			// マスクの中心サンプルはソース本体参照
			_mask.SetInputOutput(srcTexture, _tempTexture, dstTexture);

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
			_mask.Dispose();
			_tempTexture?.Dispose();
		}
		finally
		{
			// The device reference passed to the constructor is owned here and released last, even
			// if a sub-effect disposal throws; the sub-effects hold their own shared references.
			_device.Dispose();
			_isDisposed = true;
		}
	}
}
