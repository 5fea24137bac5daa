/*
 * Runs two blur effects with different tap counts on the same source, each writing through its own
 * scratch texture, then feeds both blurred results to a blend effect that writes the destination.
 * SubEffects lists small blur, large blur and blend, and is rebuilt whenever a blur is replaced so
 * it never holds a disposed instance. A lock guards tap changes, binding and disposal. The four
 * scratch textures copy the source description and are reallocated only when width, height or
 * format change. Each child gets its own share of the device reference, and this object disposes
 * its own reference last.
 */
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;
using System;
using System.Threading;
using DxFormat = SharpDX.DXGI.Format;

namespace MelraLin.Video.Filtering.DirectX.Effects;

/// <summary>
/// RawTherapee-style multi-scale microfinish (blur ladder + single combine pass).
/// </summary>
internal sealed class MultiScaleBase : IEffectCombined
{
	private readonly Ref<Device> _device;
	private readonly IShaderCompiler _compiler;
	private Blur _blurSmall;
	private Blur _blurLarge;
	private readonly BaseBlendDx _blend;
	private EffectTexture? _smallBlurred, _largeBlurred, _tempSmall, _tempLarge;
	private MelraLin.Video.Core.ImageFormat _fmtIn, _fmtOut;
	private readonly Lock _syncRoot = new Lock();
	/// <summary>
	/// Starting tap counts, used for both axes of each blur in the constructor.
	/// </summary>
	private int _tapsSmall = 7;
	private int _tapsLarge = 13;

	public IEffect[] SubEffects { get; private set; } = Array.Empty<IEffect>();

	public MultiScaleBase(Ref<Device> device, IShaderCompiler compiler)
	{
		_device = device;
		_compiler = compiler;
		_blurSmall = new Blur(device.Share(), compiler, _tapsSmall, _tapsSmall);
		_blurLarge = new Blur(device.Share(), compiler, _tapsLarge, _tapsLarge);
		_blend = new BaseBlendDx(device.Share(), compiler);
		_fmtIn = new MelraLin.Video.Core.ImageFormat(ImagePixelFormatEnum.R8G8B8A8_UNorm, MotionCatalyst.DomainModel.Video.ColorRange.PC, MotionCatalyst.DomainModel.Video.ColorSpace.AUTO);
		_fmtOut = _fmtIn;
		RebuildSubEffects();
	}

	private void RebuildSubEffects()
	{
		SubEffects = new IEffect[] { _blurSmall, _blurLarge, _blend };
	}

	/// <summary>
	/// Only a blur whose tap pair differs is replaced; for example SetTaps(8, 13) normalizes to 9
	/// and 13, recreating a 7x7 small blur as 9x9 and keeping a 13x13 large blur. A replaced blur
	/// has no input or output bound until SetInputOutput runs again.
	/// </summary>
	public void SetTaps(int tapsSmall, int tapsLarge)
	{
		lock (_syncRoot)
		{
			tapsSmall = NormalizeTaps(tapsSmall);
			tapsLarge = NormalizeTaps(tapsLarge);
			if (_blurSmall.Taps != (tapsSmall, tapsSmall))
			{
				_blurSmall.Dispose();
				_blurSmall = new Blur(_device.Share(), _compiler, tapsSmall, tapsSmall);
				_tapsSmall = tapsSmall;
			}
			if (_blurLarge.Taps != (tapsLarge, tapsLarge))
			{
				_blurLarge.Dispose();
				_blurLarge = new Blur(_device.Share(), _compiler, tapsLarge, tapsLarge);
				_tapsLarge = tapsLarge;
			}
			// Refreshes SubEffects so it points at the new blur instances.
			RebuildSubEffects();
		}
	}

	/// <summary>
	/// Clamps to 3..21, then bumps an even count to the next odd one: 2 gives 3, 10 gives 11, 20
	/// gives 21, and 22 clamps to 21.
	/// </summary>
	private static int NormalizeTaps(int taps)
	{
		taps = Math.Clamp(taps, 3, 21);
		if ((taps & 1) == 0)
		{
			taps++;
		}
		return taps;
	}

	public void SetMix(float mix)
	{
		// Forwarded without taking the lock.
		_blend.SetMix(mix);
	}

	public void SetInputOutput(IEffectTexture src, IEffectTexture dst)
	{
		if (src == null || dst == null)
		{
			// Thrown without a parameter name, whichever argument is null.
			throw new ArgumentNullException();
		}
		lock (_syncRoot)
		{
			var desc = src.Texture.Description;
			// Scratch textures must exist before the blurs and blend are bound to them.
			AllocateScratch(desc);

			// Each blur runs independently on src.
			_blurSmall.SetInputOutput(src, _tempSmall!, _smallBlurred!);
			_blurLarge.SetInputOutput(src, _tempLarge!, _largeBlurred!);
			// The blend reads the small blur first and the large blur second.
			_blend.SetInputOutput(_smallBlurred!, _largeBlurred!, dst);
			// Same rule as the single-pass effects: only a R16G16B16A16_Float source is labelled
			// 16-bit.
			var pixelFormat = (desc.Format == DxFormat.R16G16B16A16_Float) ? ImagePixelFormatEnum.R16G16B16A16_UNorm : ImagePixelFormatEnum.R8G8B8A8_UNorm;
			_fmtIn = new MelraLin.Video.Core.ImageFormat(pixelFormat, MotionCatalyst.DomainModel.Video.ColorRange.PC, MotionCatalyst.DomainModel.Video.ColorSpace.AUTO);
			_fmtOut = _fmtIn;
			Output = dst;
		}
	}

	private void AllocateScratch(Texture2DDescription desc)
	{
		// The four textures are always replaced together, so checking the first one is enough to
		// decide reuse.
		if (_smallBlurred != null && _smallBlurred.Texture.Description.Width == desc.Width && _smallBlurred.Texture.Description.Height == desc.Height && _smallBlurred.Texture.Description.Format == desc.Format)
		{
			return;
		}
		_smallBlurred?.Dispose();
		_largeBlurred?.Dispose();
		_tempSmall?.Dispose();
		_tempLarge?.Dispose();
		_smallBlurred = new EffectTexture(_device.Share(), desc, true, null, default, true);
		_largeBlurred = new EffectTexture(_device.Share(), desc, true, null, default, true);
		_tempSmall = new EffectTexture(_device.Share(), desc, true, null, default, true);
		_tempLarge = new EffectTexture(_device.Share(), desc, true, null, default, true);
	}

	public IEffectTexture? Output { get; private set; }

	public Size GetOutputSize(Size inputSize) => inputSize;

	public MelraLin.Video.Core.ImageFormat InputFormat => _fmtIn;
	public MelraLin.Video.Core.ImageFormat OutputFormat => _fmtOut;

	private bool _isDisposed;

	public void Dispose()
	{
		// Disposes the children and scratch textures, then this object's device reference; the
		// flag makes later calls return early.
		lock (_syncRoot)
		{
			if (_isDisposed)
			{
				return;
			}

			_blurSmall.Dispose();
			_blurLarge.Dispose();
			_blend.Dispose();
			_smallBlurred?.Dispose();
			_largeBlurred?.Dispose();
			_tempSmall?.Dispose();
			_tempLarge?.Dispose();
			_device.Dispose();
			_isDisposed = true;
		}
	}
}
