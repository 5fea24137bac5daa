/*
 * Turns frames into model tensors on a D3D11 device tied to an NVIDIA adapter and hands the result
 * to CUDA without a CPU copy when it can. The constructor picks the adapter, maps it to a CUDA
 * device id, creates the device and a tensor output stage, then tries to set up D3D11-to-CUDA
 * interop over that stage's shared buffer. Each call renders every frame through a per-slot effect
 * renderer. Then, under a lock on the device, it writes the batch into the shared buffer and wraps
 * the buffer's CUDA pointer as a tensor. If any of these steps fails, it reads the batch back to
 * the CPU instead.
 */
using System.Runtime.InteropServices;
using MelraLin.Video.Core;
using MelraLin.Video.Core.GPU;
using MelraLin.Video.Filtering;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.ML.Extensions;
using MelraLin.Video.ML.Interop;
using MelraLin.Utils.Types;
using MotionCatalyst.Logging;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.ML.Preprocessing;

public sealed partial class PreprocessorZeroCopyCuda : IPreprocessorZeroCopy, MelraLin.Video.ML.Base.IPreprocessor, IDisposable
{
	private readonly VideoEffectsRendererGpu[] _effectChains;

	private readonly IShaderCompiler _shaderCompiler;

	private readonly long[] _tensorShape;

	private readonly Type _tensorType;

	private readonly Ref<DeviceWithPools> _deviceWithPools;

	private readonly GpuTensorOutputZeroCopy _tensorOutput;

	private readonly int _batchSize;

	private readonly int _cudaDeviceId;

	private readonly bool _skipSync;

	private readonly bool _skipD2DCopy;

	private readonly nint _sharedCudaStream;

	private readonly Adapter? _nvAdapter;

	private CudaD3D11InteropAsync? _cudaInterop;

	private OrtMemoryInfo? _cachedCudaMemInfo;

	/// <summary>
	/// CUDA driver call that maps a DXGI adapter to a CUDA device ordinal; it returns 0 on success.
	/// </summary>
	[DllImport("nvcuda.dll", EntryPoint = "cuD3D11GetDevice")]
	private static extern int CuD3D11GetDevice(out int device, nint pAdapter);

	public PreprocessorZeroCopyCuda(IShaderCompiler shaderCompiler, Size modelInputSize, ImageFormat outputFormat, long[] tensorShape, Type tensorType, VideoNormalizationFilter normalizationFilter, int cudaDeviceId = 0, DriverType driverType = DriverType.Hardware, bool skipSync = false, nint sharedCudaStream = default(nint), bool skipD2DCopy = false, Video.Core.GPU.AdapterIdentity? preferredIdentity = null, IGpuTopologyService? topology = null)
	{
		_batchSize = (int)tensorShape[0];
		_effectChains = new VideoEffectsRendererGpu[_batchSize];
		_shaderCompiler = shaderCompiler;
		_tensorShape = tensorShape;
		_tensorType = tensorType;
		_skipSync = skipSync;
		_skipD2DCopy = skipD2DCopy;
		_sharedCudaStream = sharedCudaStream;
		IGpuTopologyService gpuTopologyService = topology ?? GpuTopologyService.Default;
		AdapterIdentity? adapterIdentity;
		// A caller-supplied identity is used as given; otherwise the topology service is asked for
		// an NVIDIA adapter.
		if (preferredIdentity.HasValue)
		{
			adapterIdentity = preferredIdentity;
			Log.Video.Debug($"Using caller-coordinated NVIDIA adapter identity: {preferredIdentity.Value}");
		}
		else
		{
			adapterIdentity = gpuTopologyService.SelectForVendor(AdapterVendorPreference.Nvidia);
			Log.Video.Debug((adapterIdentity.HasValue ? $"Selected NVIDIA adapter via topology service: {adapterIdentity.Value}" : "No NVIDIA adapter found via topology service"));
		}
		_nvAdapter = ((!adapterIdentity.HasValue) ? null : gpuTopologyService.ResolveAdapter(adapterIdentity.Value));
		// Without an adapter the preprocessor is still built, and the caller's device id is kept
		// unchanged.
		if (_nvAdapter == null)
		{
			Log.Video.Info("CUDA preprocessor unavailable — no NVIDIA adapter present");
			_cudaDeviceId = cudaDeviceId;
		}
		else
		{
			int resolvedDeviceId = cudaDeviceId;
			// On failure the passed cudaDeviceId stays in use. For example, cudaDeviceId 0 and a
			// successful lookup that returns 1 make _cudaDeviceId 1.
			int result = CuD3D11GetDevice(out var device, _nvAdapter.NativePointer);
			if (result == 0)
			{
				resolvedDeviceId = device;
				Log.Video.Debug($"Resolved CUDA device {resolvedDeviceId} from NVIDIA adapter");
			}
			else
			{
				Log.Video.Debug($"cuD3D11GetDevice failed (error {result}), using cudaDeviceId={cudaDeviceId}");
			}
			_cudaDeviceId = resolvedDeviceId;
		}
		// The device is created on the chosen adapter and flagged SingleThreaded;
		// PreprocessAndConvertToOrtValue locks on it around the work done on the immediate
		// context.
		_deviceWithPools = DeviceFactory.CreateWithPools(driverType, DeviceCreationFlags.BgraSupport | DeviceCreationFlags.SingleThreaded, pool: false, tryD3D12First: false, adapter: _nvAdapter);
		ImageMediaType mediaType = new ImageMediaType(outputFormat, modelInputSize);
		bool isSupported = CudaD3D11InteropAsync.IsSupported;
		Log.Video.Debug($"CudaD3D11InteropAsync.IsSupported = {isSupported}");
		// The output stage gets the interop support flag and the batch size, and it must exist
		// before TrySetupCudaInterop reads its shared buffer.
		_tensorOutput = new GpuTensorOutputZeroCopy(_deviceWithPools.Share(), mediaType, outputFormat, _shaderCompiler, normalizationFilter, (uint)_batchSize, isSupported);
		Log.Video.Debug($"IsCudaSharedBufferAvailable = {_tensorOutput.IsCudaSharedBufferAvailable}");
		TrySetupCudaInterop();
	}

	/// <summary>
	/// Leaves _cudaInterop null when there is no shared buffer or TryCreate fails. This method runs
	/// only from the constructor, so IsZeroCopyAvailable then stays false for the life of the
	/// instance.
	/// </summary>
	private void TrySetupCudaInterop()
	{
		if (!_tensorOutput.IsCudaSharedBufferAvailable || _tensorOutput.CudaSharedBuffer == null)
		{
			Log.Video.Debug("TrySetupCudaInterop: shared buffer not available");
			return;
		}
		Log.Video.Debug("TrySetupCudaInterop: calling CudaD3D11InteropAsync.TryCreate");
		_cudaInterop = CudaD3D11InteropAsync.TryCreate(_tensorOutput.CudaSharedBuffer, _deviceWithPools.Value.Device, _deviceWithPools.Value.Device.ImmediateContext, _cudaDeviceId, _sharedCudaStream, _skipD2DCopy);
		if (_cudaInterop != null)
		{
			string text = ((_sharedCudaStream != IntPtr.Zero) ? "using shared stream" : "using own stream");
			Log.Video.Debug("TrySetupCudaInterop: success — async interop with permanent mapping (" + text + ")");
		}
		else
		{
			Log.Video.Debug("TrySetupCudaInterop: failed — falling back to CPU path");
		}
	}

	public bool IsZeroCopyAvailable
	{
		get
		{
			if (_cudaInterop != null)
			{
				return _tensorOutput.IsCudaSharedBufferAvailable;
			}
			return false;
		}
	}

	/// <summary>
	/// Zero when no interop was set up.
	/// </summary>
	public nint CudaStream => _cudaInterop?.CudaStream ?? IntPtr.Zero;

	public Ref<OrtValue> PreprocessAndConvertToOrtValue(Ref<NativeImage> image, ImageProcessingTransforms processingTransforms)
	{
		// Wraps a single frame as a batch of one; the batch overload throws unless the tensor's
		// batch size is 1.
		return PreprocessAndConvertToOrtValue(new RefArray<NativeImage>(new Ref<NativeImage>[1] { image }), new ImageProcessingTransforms[1] { processingTransforms });
	}

	public Ref<OrtValue> PreprocessAndConvertToOrtValue(RefArray<NativeImage> images, ImageProcessingTransforms[] imageProcessingTransforms)
	{
		using (RefArray<NativeImage> _ = images)
		{
			ArgumentOutOfRangeException.ThrowIfNotEqual(_batchSize, images.Length, "_batchSize");
			for (int i = 0; i < _batchSize; i++)
			{
				// Renderers are created lazily through a reference into the array, so each batch
				// position keeps its renderer across calls.
				ref VideoEffectsRendererGpu reference = ref _effectChains[i];
				if (reference == null)
				{
					reference = new VideoEffectsRendererGpu(_deviceWithPools.ShareDevice(), false, Format.B8G8R8X8_UNorm, _shaderCompiler, true);
				}
			}
			IEffectTexture[] array = new IEffectTexture[images.Length];
			for (int j = 0; j < images.Length; j++)
			{
				// Rendering happens outside the lock, and each renderer gets its own share of its
				// frame.
				array[j] = _effectChains[j].Render(images[j].Share(), imageProcessingTransforms[j]);
			}
			lock (_deviceWithPools.Value.Device)
			{
				// When zero copy is unavailable or TryCreateCudaOrtValue returns null, the CPU
				// readback below is used.
				if (IsZeroCopyAvailable)
				{
					Ref<OrtValue>? result = TryCreateCudaOrtValue(array);
					if (result.HasValue)
					{
						return result.Value;
					}
				}
				using Ref<NativeImage> refArray = _tensorOutput.ProcessToCpu(_deviceWithPools.Value.Device.ImmediateContext, array);
				return refArray.ToOrtValue(_tensorType, _tensorShape);
			}
		}
	}

	/// <summary>
	/// Returns null instead of throwing on any failure, so the caller falls back to the CPU path.
	/// The steps run in order: fill the shared buffer from the textures, sync D3D11 work to CUDA
	/// (the sync may be skipped through _skipSync), then wrap the buffer as a tensor.
	/// </summary>
	private Ref<OrtValue>? TryCreateCudaOrtValue(IEffectTexture[] effectTextures)
	{
		if (_cudaInterop == null || !_cudaInterop.IsValid)
		{
			return null;
		}
		try
		{
			DeviceContext immediateContext = _deviceWithPools.Value.Device.ImmediateContext;
			if (!_tensorOutput.ProcessToCudaSharedBuffer(immediateContext, effectTextures, true))
			{
				return null;
			}
			if (!_cudaInterop.SyncD3D11ToCuda(_skipSync))
			{
				return null;
			}
			if (_cachedCudaMemInfo == null)
			{
				// The memory info is built on the first successful pass and reused by later calls.
				_cachedCudaMemInfo = new OrtMemoryInfo("Cuda", OrtAllocatorType.DeviceAllocator, _cudaDeviceId, OrtMemType.Default);
			}
			// CreateTensorValueWithData wraps the existing device memory at CleanPointer without
			// copying it, with the output buffer size as the byte length.
			return OrtValue.CreateTensorValueWithData(_cachedCudaMemInfo, TensorBase.GetTypeInfo(_tensorType).ElementType, _tensorShape, _cudaInterop.CleanPointer, (long)_tensorOutput.OutputBufferSizeBytes).Own();
		}
		catch
		{
			return null;
		}
	}
}
