using System;
using System.Collections.Generic;
using System.Threading;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.ML.Base;
using MelraLin.Video.ML.Extensions;
using Microsoft.ML.OnnxRuntime;
using MotionCatalyst.Logging;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using TelnoRen.Utilities.Ref;
using Device = SharpDX.Direct3D11.Device;

namespace MelraLin.Video.ML.Preprocessing;

/// <summary>
/// Effect-chain preprocessor: GPU effect chain rendering + GPU color conversion + CPU copy-back. Uses VideoEffectsRendererGpu + GpuCopyBackTensorBatch.
/// </summary>
public sealed class PreprocessorEffectChainGpu : IPreprocessor
{
    // A device rebuild is a best-effort recovery from device loss. Cap consecutive failed
    // rebuilds so a device that stays lost does not cause a device-creation storm. The counter
    // resets on any successful batch.
    private const int MaxConsecutiveDeviceRebuildFailures = 5;
    private readonly VideoEffectsRendererGpu[] _effectChains;
	private readonly IShaderCompiler _shaderCompiler;
	private readonly long[] _tensorShape;
	private readonly Type _tensorType;
	private Ref<DeviceWithPools> _deviceWithPools;
	private GpuCopyBackTensorBatch _copyBack;
	private readonly int _batchSize;
	private readonly Func<bool, Ref<DeviceWithPools>> _createDevice;
	private readonly Size _modelInputSize;
	private readonly ImageFormat _outputFormat;
	private readonly VideoNormalizationFilter _normalizationFilter;
	private int _consecutiveDeviceRebuildFailures;
	private bool _isDisposed;
	private volatile bool _disposeRequested;

	public PreprocessorEffectChainGpu(IShaderCompiler shaderCompiler,
            Size modelInputSize,
            ImageFormat outputFormat,
            long[] tensorShape,
            Type tensorType,
            VideoNormalizationFilter normalizationFilter,
            DriverType driverType = DriverType.Hardware) :
        this(shaderCompiler,
            modelInputSize,
            outputFormat,
            tensorShape,
            tensorType,
            normalizationFilter,
            createDevice: afterDeviceLoss =>
                DeviceFactory.CreateWithPools(driverType, DeviceCreationFlags.BgraSupport, true, !afterDeviceLoss, adapter: null))
	{
	}

	private readonly Lock _syncRoot = new();

	internal PreprocessorEffectChainGpu(IShaderCompiler shaderCompiler,
		Size modelInputSize,
		ImageFormat outputFormat,
		long[] tensorShape,
		Type tensorType,
		VideoNormalizationFilter normalizationFilter,
		Func<bool, Ref<DeviceWithPools>> createDevice)
	{
		// The first tensor dimension is the batch size; every call must supply exactly that many
		// images, for example shape [4,3,224,224] requires four images.
		_batchSize = (int)tensorShape[0];
		_effectChains = new VideoEffectsRendererGpu[_batchSize];

		_shaderCompiler = shaderCompiler;
		_tensorShape = tensorShape;
		_tensorType = tensorType;
		_createDevice = createDevice;
		_modelInputSize = modelInputSize;
		_outputFormat = outputFormat;
		_normalizationFilter = normalizationFilter;

		(_deviceWithPools, _copyBack) = CreateDeviceResources(afterDeviceLoss: false);
    }

	public void Dispose()
	{
		// Record the request; if a preprocessing call currently holds the lock, it performs
		// the disposal once it has finished.
		_disposeRequested = true;
		DisposeIfRequested();
	}

	private void DisposeIfRequested()
	{
		// Skips when the current thread already holds the lock, because disposing here would free
		// resources the running call still uses; that call disposes in its finally instead.
		// TryEnter means a concurrent call never blocks Dispose.
		if (! _disposeRequested || _syncRoot.IsHeldByCurrentThread || ! _syncRoot.TryEnter())
		{
			return;
		}

		try
		{
			if (! _isDisposed)
			{
				_isDisposed = true;
				DisposeDeviceResources();
			}
		}
		finally
		{
			_syncRoot.Exit();
		}
	}

	// Single-image preprocessing path
	public Ref<OrtValue> PreprocessAndConvertToOrtValue(Ref<NativeImage> image, ImageProcessingTransforms processingTransforms)
    {
		return PreprocessAndConvertToOrtValue(new RefArray<NativeImage>([image]), [processingTransforms]);
    }

    public Ref<OrtValue> PreprocessAndConvertToOrtValue(RefArray<NativeImage> images, ImageProcessingTransforms[] imageProcessingTransforms)
    {
		using var borrowedImages = images;

        // The effect chains and the copy-back are sized for _batchSize, so a batch of any other
        // length is rejected before any GPU work starts.
        ArgumentOutOfRangeException.ThrowIfNotEqual(_batchSize, images.Length, nameof(_batchSize));

		try
		{
			return PreprocessLocked(images, imageProcessingTransforms);
		}
		finally
		{
			DisposeIfRequested();
		}
    }

    private Ref<OrtValue> PreprocessLocked(RefArray<NativeImage> images, ImageProcessingTransforms[] imageProcessingTransforms)
    {
		// Serialize rendering and copy-back against disposal, which tears these resources down.
		using var scope = _syncRoot.EnterScope();
		// Checking the request flag too stops new work from starting once Dispose has been
		// requested but is still waiting on an in-progress call.
		ObjectDisposedException.ThrowIf(_isDisposed || _disposeRequested, this);

		try
		{
			var result = RenderAndConvert(images, imageProcessingTransforms);
			// Any successful batch clears the count, so losses spread far apart never reach the
			// limit.
			_consecutiveDeviceRebuildFailures = 0;
			return result;
		}
		catch (Exception ex) when (DeviceLost.IsDeviceLost(ex) && _consecutiveDeviceRebuildFailures < MaxConsecutiveDeviceRebuildFailures)
		{
			// The device is gone and its resources cannot recover, so every later frame would
			// fail as well. Rebuild the device and resources and retry the batch once.
			_consecutiveDeviceRebuildFailures++;
			Log.Video.Warn(ex, $"Preprocessor device lost; rebuilding device resources (attempt {_consecutiveDeviceRebuildFailures}/{MaxConsecutiveDeviceRebuildFailures})");
			RebuildDeviceResources();
			// A second device loss during this retry is thrown to the caller; the counter stays
			// raised, so the next call may rebuild again until the limit is reached.
			var result = RenderAndConvert(images, imageProcessingTransforms);
			_consecutiveDeviceRebuildFailures = 0;
			return result;
		}
		catch (Exception ex) when (DeviceLost.IsDeviceLost(ex) && _consecutiveDeviceRebuildFailures == MaxConsecutiveDeviceRebuildFailures)
		{
			// The rebuild limit is reached. Count this batch so later device losses pass through
			// without further rebuilds; a successful batch resets the counter.
			_consecutiveDeviceRebuildFailures++;
			Log.Video.Error(ex, $"Preprocessor device still lost after {MaxConsecutiveDeviceRebuildFailures} rebuilds in a row; no more rebuilds until a batch succeeds or the preprocessor is recreated");
			throw;
		}
    }

    private Ref<OrtValue> RenderAndConvert(RefArray<NativeImage> images, ImageProcessingTransforms[] imageProcessingTransforms)
	{
		// One VideoEffectsRendererGpu per batch position, created lazily on first use.
		var count = images.Length;
		for (var i = 0; i < count; i++)
		{
			// Renderers are bound to the current device; the rebuild disposes them and sets them
			// to null, so they are re-created here on the new device.
			_effectChains[i] ??= new VideoEffectsRendererGpu(_deviceWithPools.ShareDevice(), false, Format.B8G8R8X8_UNorm, _shaderCompiler, true);
		}

		// Apply effects on the GPU
		var effectTextures = new IEffectTexture[images.Length];
		for (var i = 0; i < images.Length; i++)
		{
            effectTextures[i] = _effectChains[i].Render(images[i].Share(), imageProcessingTransforms[i], null, false);
        }
        
		// Must lock device if we are using it
		lock (_deviceWithPools.Value.Device)
		{
			// Convert RGB to CHW/HWC and copy back to CPU.
			using var nativeImage = _copyBack.Copy(_deviceWithPools.Value.Device.ImmediateContext, effectTextures);

			// Convert NativeImage to OrtValue
			return nativeImage.ToOrtValue(_tensorType, _tensorShape);
		}
    }

	private void RebuildDeviceResources()
	{
		// Stage the new device and its dependents before touching the existing ones, so a
		// re-creation failure leaves the preprocessor intact.
		var (staged, stagedCopyBack) = CreateDeviceResources(afterDeviceLoss: true);

		// Disposing the effect chains as well forces them to be re-created on the staged device at
		// the next render.
		DisposeDeviceResources();
		_deviceWithPools        = staged;
		_copyBack               = stagedCopyBack;
	}

    private (Ref<DeviceWithPools> deviceWithPools, GpuCopyBackTensorBatch copyBack) CreateDeviceResources(bool afterDeviceLoss)
    {
		// The copy-back receives its own shared reference to the device; both references are
		// released if creating the copy-back fails.
		var deviceWithPoolsRef = _createDevice(afterDeviceLoss);
		// Two references are handed out: one owned by the copy-back, one kept by this class, so
		// each owner disposes its own.
		var deviceWithPoolsShare = deviceWithPoolsRef.Share();

		try
		{
			var copyBack = new GpuCopyBackTensorBatch(deviceWithPoolsShare,
			                                          new ImageMediaType(_outputFormat, _modelInputSize),
			                                          _outputFormat, _shaderCompiler, _normalizationFilter,
			                                          (uint)_batchSize);

			return (deviceWithPoolsRef, copyBack);
		}
		catch
		{
			deviceWithPoolsShare.Dispose();
			deviceWithPoolsRef.Dispose();
			throw;
		}
    }

    private void DisposeDeviceResources()
	{
		for (var i = 0; i < _effectChains.Length; i++)
		{
			_effectChains[i]?.Dispose();
			// Nulling the slot lets the ??= in RenderAndConvert rebuild the renderer after a
			// device rebuild.
			_effectChains[i] = null!;
		}

		_copyBack.Dispose();
		_deviceWithPools.Dispose();
    }

	// Diagnostic accessors for tests. Internal because these expose live device handles.
	internal Device DeviceForTesting => _deviceWithPools.Value.Device;

	internal IReadOnlyList<VideoEffectsRendererGpu> EffectChainsForTesting => _effectChains;
}
