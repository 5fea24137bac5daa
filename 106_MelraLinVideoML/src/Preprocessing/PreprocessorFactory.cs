/*
 * Builds the preprocessor that turns video frames into model input tensors, choosing the
 * implementation from the type and options fixed at construction. Create is called once per model
 * input with the normalization filter, output format, input size, tensor shape and tensor type.
 * The stored shader compiler, driver type, pipelining flag, adapter identity, topology and shared
 * DirectML device are passed to whichever constructor the type selects. On the CUDA path the
 * recording adapter is passed on only when it is an NVIDIA one.
 */
using MelraLin.Video.Core;
using MelraLin.Video.Core.Filtering;
using MelraLin.Video.Core.GPU;
using MelraLin.Video.Filtering;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.ML.Base;
using MelraLin.Utils.Types;
using MotionCatalyst.Logging;
using SharpDX.DXGI;
using SharpDX.Direct3D;

namespace MelraLin.Video.ML.Preprocessing;

public sealed class PreprocessorFactory : IPreprocessorFactory
{
	private readonly VideoFilterChainFactory _videoFilterChainFactory;

	private readonly PreprocessorTypeEnum _preprocessorType;

	private readonly DriverType _driverType;

	private readonly IShaderCompiler _shaderCompiler;

	private readonly bool _usePipelining;

	private readonly bool _skipD2DCopy;

	private readonly AdapterIdentity? _recordingAdapterIdentity;

	private readonly IGpuTopologyService _topology;

	private readonly DirectMLDevice? _sharedDmlDevice;

	/// <summary>
	/// Defaults give a hardware-driver EffectChainGPU factory with no pipelining; the adapter
	/// identity, topology and DirectML device stay null unless supplied.
	/// </summary>
	public PreprocessorFactory(VideoFilterChainFactory videoFilterChainFactory, IShaderCompiler shaderCompiler, PreprocessorTypeEnum preprocessorType = PreprocessorTypeEnum.EffectChainGPU, DriverType driverType = DriverType.Hardware, bool usePipelining = false, bool skipD2DCopy = false, AdapterIdentity? recordingAdapterIdentity = null, IGpuTopologyService? topology = null, DirectMLDevice? sharedDmlDevice = null)
	{
		_videoFilterChainFactory = videoFilterChainFactory;
		_preprocessorType = preprocessorType;
		_driverType = driverType;
		_shaderCompiler = shaderCompiler;
		_usePipelining = usePipelining;
		_skipD2DCopy = skipD2DCopy;
		_recordingAdapterIdentity = recordingAdapterIdentity;
		_topology = topology;
		_sharedDmlDevice = sharedDmlDevice;
	}

	public IPreprocessor Create(VideoNormalizationFilter normalizationFilter, ImageFormat outputFormat, Size modelInputSize, long[] tensorShape, Type tensorType)
	{
		// Each branch constructs a new object, so every call yields a separate preprocessor with
		// its own resources.
		switch (_preprocessorType)
		{
			case PreprocessorTypeEnum.VideoFilterChain:
				// This branch logs at error level but still builds and returns the filter-chain
				// preprocessor.
				Log.Video.Error($"Attempting to create obsolete VideoFilterChain preprocessor (type: {_preprocessorType})");
				return new PreprocessorVideoFilterChain(_videoFilterChainFactory, outputFormat, tensorShape, tensorType, normalizationFilter);
			case PreprocessorTypeEnum.EffectChainGPU:
				return new PreprocessorEffectChainGpu(_shaderCompiler, modelInputSize, outputFormat, tensorShape, tensorType, normalizationFilter, _driverType);
			case PreprocessorTypeEnum.ZeroCopyGPU:
				// The recording adapter takes priority; without one, the default topology service
				// picks an adapter with automatic vendor preference.
				AdapterIdentity? adapterIdentity = _recordingAdapterIdentity ?? GpuTopologyService.Default.SelectForVendor(AdapterVendorPreference.Auto);
				if (_usePipelining)
				{
					return new PipelinedPreprocessorZeroCopyGpu(_shaderCompiler, modelInputSize, outputFormat, tensorShape, tensorType, normalizationFilter, _driverType, adapterIdentity, null, _sharedDmlDevice);
				}
				return new PreprocessorZeroCopyGpu(_shaderCompiler, modelInputSize, outputFormat, tensorShape, tensorType, normalizationFilter, _driverType, useD3D12Textures: false, adapterIdentity, null, _sharedDmlDevice);
			case PreprocessorTypeEnum.ZeroCopyCUDA:
				// A non-NVIDIA recording adapter is dropped here, so the CUDA preprocessor falls
				// back to its own search for an NVIDIA adapter.
				AdapterIdentity? adapterIdentity2 = SelectCudaAdapterIdentity(_recordingAdapterIdentity);
				if (_usePipelining)
				{
					return new PipelinedPreprocessorZeroCopyCuda(_shaderCompiler, modelInputSize, outputFormat, tensorShape, tensorType, normalizationFilter, 0, _driverType, _skipD2DCopy, adapterIdentity2, _topology);
				}
				// Device id 0 and stream 0 are passed; with a zero stream the interop creates its
				// own stream, and the id 0 is replaced when the adapter resolves to a CUDA device.
				return new PreprocessorZeroCopyCuda(_shaderCompiler, modelInputSize, outputFormat, tensorShape, tensorType, normalizationFilter, 0, _driverType, skipSync: false, 0, _skipD2DCopy, adapterIdentity2, _topology);
			default:
				// Reached for any enum value not handled above.
				throw new ArgumentOutOfRangeException();
		}
	}

	/// <summary>
	/// Returns the identity unchanged only when it is present and its vendor is NVIDIA; both null
	/// and any other vendor give null.
	/// </summary>
	internal static AdapterIdentity? SelectCudaAdapterIdentity(MelraLin.Video.Core.GPU.AdapterIdentity? recordingAdapterIdentity)
	{
		if (!recordingAdapterIdentity.HasValue || recordingAdapterIdentity.GetValueOrDefault().Vendor != GpuVendorDetection.GpuVendor.Nvidia)
		{
			return null;
		}
		return recordingAdapterIdentity;
	}
}
