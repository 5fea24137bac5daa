/*
 * Converts a batch of effect textures into a float tensor on the GPU and offers several ways to
 * deliver it. The first is a D3D11 compute pass whose output is copied into a pooled staging
 * buffer for the CPU. The second is a set of D3D11 texture passes that write into a texture
 * aliased over a D3D12 buffer. The third is two native D3D12 dispatches, one through an async
 * dispatcher and one on the direct queue. The fourth is a shared D3D11 buffer. The constructor
 * always builds the D3D11 compute object and then tries each optional path; a path that fails
 * disposes its own resources so its availability flag reads false. UpdateParameters pushes
 * normalization values to every path that exists, and Dispose releases everything once.
 */
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Types;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.Filtering.DirectX.Convert.Output;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MotionCatalyst.Logging;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11;
using SharpDX.Direct3D12;
using SharpDX.DXGI;
using TelnoRen.Utilities.Ref;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Numerics;
using System.Runtime.InteropServices;
using BindFlags = SharpDX.Direct3D11.BindFlags;
using Buffer = SharpDX.Direct3D11.Buffer;
using CpuAccessFlags = SharpDX.Direct3D11.CpuAccessFlags;
using DeviceContext = SharpDX.Direct3D11.DeviceContext;
using Format = SharpDX.DXGI.Format;
using Resource = SharpDX.Direct3D12.Resource;
using ResourceDescription = SharpDX.Direct3D12.ResourceDescription;
using ResourceDimension = SharpDX.Direct3D12.ResourceDimension;
using TextureLayout = SharpDX.Direct3D12.TextureLayout;
using ResourceOptionFlags = SharpDX.Direct3D11.ResourceOptionFlags;
using ResourceUsage = SharpDX.Direct3D11.ResourceUsage;
using ShaderFlags = SharpDX.D3DCompiler.ShaderFlags;
using Texture2D = SharpDX.Direct3D11.Texture2D;
using UnorderedAccessViewDescription = SharpDX.Direct3D11.UnorderedAccessViewDescription;
using UnorderedAccessViewDimension = SharpDX.Direct3D11.UnorderedAccessViewDimension;
using Vector2 = SharpDX.Vector2;
using Vector4 = SharpDX.Vector4;

namespace MelraLin.Video.Filtering
{
	public sealed partial class GpuTensorOutputZeroCopy : IDisposable
	{
		private const int MaxTexturesPerPass = 16;
		/// <summary>
		/// Fixed row width of the aliased R32_Float texture. The height is derived from it; for
		/// example, 3,145,728 floats give 1536 rows and 5000 floats give 3 rows, with the last row
		/// partly unused.
		/// </summary>
		private const int AlignedPhysicalWidth = 2048;

		/// <summary>
		/// Always created, and its output buffer size sets the size of every other buffer here.
		/// ProcessToCpu is the only method that renders with it.
		/// </summary>
		private readonly BgraToTensorCompute _compute;
		/// <summary>
		/// Disposed last in Dispose. ProcessToCpu also attaches it to each returned image through
		/// OwnWithDep.
		/// </summary>
		private readonly Ref<DeviceWithPools> _deviceWithPools;
		private readonly IShaderCompiler _shaderCompiler;
		private readonly ImageMediaType _inputMediaType;
		private readonly ImageFormat _outputImageFormat;
		private readonly int _textureWidth;
		private readonly int _textureHeight;

		/// <summary>
		/// The four aliased fields and the pass list are set together on success, and all are null
		/// when the zero-copy path is unavailable.
		/// </summary>
		private Resource? _d3d12OutputBuffer;
		private Resource? _d3d12AliasedTexture;
		private Texture2D? _wrappedD3D11Texture;
		private Heap? _d3d12OutputHeap;
		private List<BgraToTensorTexturePass>? _texturePasses;

		private D3D12BgraToTensorPipeline? _d3d12Pipeline;
		private Resource? _d3d12ConstantBuffer;
		private Heap? _d3d12ConstantBufferHeap;
		/// <summary>
		/// Kept after upload because both D3D12 dispatch methods read InputSizeX and InputSizeY
		/// from it to size the thread-group grid.
		/// </summary>
		private D3D12BgraToTensorPipeline.Parameters _d3d12Parameters;

		private SharpDX.Direct3D12.Resource? _d3d12DirectBuffer;
		private CommandAllocator? _d3d12DirectAllocator;
		/// <summary>
		/// Created and then closed immediately, so every call to ProcessToGpuViaD3D12Direct can
		/// begin with a Reset.
		/// </summary>
		private GraphicsCommandList? _d3d12DirectCommandList;

		private Buffer? _cudaSharedBuffer;
		private UnorderedAccessView? _cudaSharedBufferUav;
		private List<BgraToTensorComputePass>? _cudaComputePasses;

		private bool _isDisposed;

		/// <summary>
		/// Holds the value returned by SignalDirectFence after the most recent ProcessToGpu or
		/// ProcessToGpuViaD3D12Direct submission.
		/// </summary>
		public long LastDirectFenceValue { get; private set; }

		public bool IsZeroCopyAvailable =>
			_d3d12OutputBuffer != null && _wrappedD3D11Texture != null && _texturePasses != null;

		public bool IsD3D12NativeComputeAvailable =>
			_d3d12Pipeline != null && _d3d12DirectBuffer != null;

		public bool IsCudaSharedBufferAvailable =>
			_cudaSharedBuffer != null && _cudaComputePasses != null;

		public Buffer? CudaSharedBuffer => _cudaSharedBuffer;

		public Resource? D3D12OutputBuffer => _d3d12OutputBuffer;

		public Resource? D3D12DirectBuffer => _d3d12DirectBuffer;

		public Resource? D3D12AliasedTexture => _d3d12AliasedTexture;

		public int OutputBufferSizeBytes => _compute.OutputBuffer.Description.SizeInBytes;

		public Buffer OutputBuffer => _compute.OutputBuffer;

		public ImageMediaType OutputMediaType => _compute.OutputMediaType;

		public int BatchSize { get; }

		public GpuTensorOutputZeroCopy(
			Ref<DeviceWithPools> deviceWithPools,
			ImageMediaType inputMediaType,
			ImageFormat outputImageFormat,
			IShaderCompiler shaderCompiler,
			VideoNormalizationFilter filter,
			uint batchSize,
			bool enableCudaSharedBuffer = false)
		{
			ArgumentNullException.ThrowIfNull(inputMediaType);

			// The unsigned batch size is cast to int. Every Process method checks the texture
			// array length against this value.
			BatchSize = (int)batchSize;

			_deviceWithPools = deviceWithPools;
			_shaderCompiler = shaderCompiler;
			_inputMediaType = inputMediaType;
			_outputImageFormat = outputImageFormat;

			// A null filter falls back to VideoNormalizationFilter.Default, and that fallback is
			// what every path receives.
			VideoNormalizationFilter filter2 = filter ?? VideoNormalizationFilter.Default;

			_compute = new BgraToTensorCompute(deviceWithPools.ShareDevice(), shaderCompiler, inputMediaType, outputImageFormat, batchSize);
			// This runs before any optional path exists, so only _compute receives the parameters
			// here. Each Try method below applies the filter to its own path as it builds it.
			UpdateParameters(filter2);

			int bufferSize = _compute.OutputBuffer.Description.SizeInBytes;
			int floatCount = bufferSize / sizeof(float);
			_textureWidth = AlignedPhysicalWidth;
			// Ceiling division, so the texture always holds at least floatCount floats.
			_textureHeight = (floatCount + _textureWidth - 1) / _textureWidth;

			bool supportsZeroCopy = _deviceWithPools.Value.SupportsZeroCopy;
			bool isFloat32 = outputImageFormat.PixelFormat == ImagePixelFormatEnum.RGBA128FloatMultiPlanar;

			// Both optional GPU paths need float32 output. The aliased and native D3D12 paths also
			// need the device to report zero-copy support.
			if (supportsZeroCopy && isFloat32)
			{
				TryCreateAliasedResources(bufferSize, filter2);
				TryCreateD3D12NativeComputePipeline(batchSize, filter2);
			}

			if (enableCudaSharedBuffer && isFloat32)
			{
				TryCreateCudaSharedBuffer(bufferSize, batchSize, filter2);
			}
		}

		private void TryCreateAliasedResources(int bufferSize, VideoNormalizationFilter normalizationFilter)
		{
			try
			{
				var result = _deviceWithPools.Value.CreateAliasedBufferAndTexture(
					bufferSize, _textureWidth, _textureHeight, Format.R32_Float);

				// A null result means no aliased pair was created, and the fields stay null.
				if (result == null)
					return;

				(_d3d12OutputBuffer, _d3d12AliasedTexture, _wrappedD3D11Texture, _d3d12OutputHeap) = result.Value;

				// The passes are built only after all four aliased fields are set. Any exception
				// tears down whatever was created, so IsZeroCopyAvailable stays false.
				CreateTexturePasses(normalizationFilter);
			}
			catch
			{
				DisposeAliasedResources();
			}
		}

		private void TryCreateCudaSharedBuffer(int bufferSize, uint batchSize, VideoNormalizationFilter normalizationFilter)
		{
			try
			{
				// The buffer is the same byte size as the compute output and is created with the
				// Shared option flag and unordered-access binding.
				var bufferDesc = new BufferDescription
				{
					BindFlags = BindFlags.UnorderedAccess,
					CpuAccessFlags = CpuAccessFlags.None,
					OptionFlags = ResourceOptionFlags.Shared,
					SizeInBytes = bufferSize,
					Usage = ResourceUsage.Default,
					StructureByteStride = 0
				};
				_cudaSharedBuffer = new Buffer(_deviceWithPools.Value.Device, bufferDesc);

				// The view covers bufferSize / 4 float elements, one for each 32-bit value in the
				// buffer.
				_cudaSharedBufferUav = new UnorderedAccessView(
					_deviceWithPools.Value.Device, _cudaSharedBuffer,
					new UnorderedAccessViewDescription
					{
						Format = Format.R32_Float,
						Dimension = UnorderedAccessViewDimension.Buffer,
						Buffer = new UnorderedAccessViewDescription.BufferResource
						{
							FirstElement = 0,
							ElementCount = bufferSize / 4,
							Flags = UnorderedAccessViewBufferFlags.None
						}
					});

				CreateCudaComputePasses(batchSize, normalizationFilter);
			}
			catch (Exception ex)
			{
				// The failure is written to the console and the debug log, and then the partly
				// built buffer, view and passes are disposed.
				Console.WriteLine($"[CUDA-DIAG] Shared buffer setup failed: {ex.GetType().Name}: {ex.Message}");
				Log.Video.Debug(ex, $"CUDA shared buffer setup failed");
				DisposeCudaSharedBuffer();
			}
		}

		private void UpdateCudaComputePassParameters(VideoNormalizationFilter normalizationFilter)
		{
			if (_cudaComputePasses == null)
				return;

			var inputSize = new Vector2(_inputMediaType.Size.Width, _inputMediaType.Size.Height);
			var subtract = new Vector4(normalizationFilter.Subtract.X, normalizationFilter.Subtract.Y, normalizationFilter.Subtract.Z, normalizationFilter.Subtract.W);
			var divide = new Vector4(normalizationFilter.Divide.X, normalizationFilter.Divide.Y, normalizationFilter.Divide.Z, normalizationFilter.Divide.W);

			foreach (var pass in _cudaComputePasses)
			{
				// Each pass keeps its own batch size; only the input size and the normalization
				// vectors change.
				pass.UpdateParameters(inputSize, pass.BatchSize, subtract, divide);
			}
		}

		private void TryCreateD3D12NativeComputePipeline(uint batchSize, VideoNormalizationFilter normalizationFilter)
		{
			const int SingleDispatchTextureLimit = 128;
			// Batches larger than 128 are rejected before anything is allocated. A batch of 200,
			// for example, logs an error and leaves IsD3D12NativeComputeAvailable false.
			if (batchSize > SingleDispatchTextureLimit)
			{
				Log.Video.Error($"DirectML zero-copy batch size {batchSize} exceeds the single-dispatch limit of {SingleDispatchTextureLimit}; native D3D12 compute disabled for this size.");
				return;
			}

			try
			{
				SharpDX.Direct3D12.Device? device = _deviceWithPools.Value.Device12;
				// Without a D3D12 device nothing is created, and the path stays unavailable.
				if (device == null)
					return;

				var shaderSource = new BgraToTensorComputeShaderSource(
					"DirectX.Convert.Output.BgraToTensorCompute.hlsl",
					"CHWTensorF32",
					batchSize,
					false,
					false);

				string shader = shaderSource.GetShader();
				ShaderFlags flags = ShaderFlags.OptimizationLevel3 | ShaderFlags.SkipValidation;
				// The shader is compiled with the cs_5_0 profile, with validation skipped and
				// optimization level 3.
				byte[] bytecode = _shaderCompiler.GetBytecode(shaderSource, "cs_5_0", shader, flags);

				_d3d12Pipeline = new D3D12BgraToTensorPipeline(device, bytecode, (int)batchSize);

				// 256 bytes matches the size multiple that D3D12 requires for constant buffers.
				// The buffer lives in an upload heap so the CPU can rewrite it with Map on every
				// parameter update.
				int constSize = 256;
				var constDesc = new ResourceDescription
				{
					Dimension = ResourceDimension.Buffer,
					Alignment = 0,
					Width = constSize,
					Height = 1,
					DepthOrArraySize = 1,
					MipLevels = 1,
					Format = Format.Unknown,
					SampleDescription = new SampleDescription(1, 0),
					Layout = TextureLayout.RowMajor,
					Flags = ResourceFlags.None
				};
				var constHeapProps = new HeapProperties(HeapType.Upload, 1, 1);
				_d3d12ConstantBuffer = device.CreateCommittedResource(
					constHeapProps, HeapFlags.None, constDesc,
					ResourceStates.GenericRead, null);

				// The parameters can be written only now, because UpdateD3D12Parameters returns
				// early while _d3d12ConstantBuffer is null.
				UpdateD3D12Parameters(normalizationFilter);

				int bufferSize = _compute.OutputBuffer.Description.SizeInBytes;
				// This is a separate committed buffer of the same size, used only by
				// ProcessToGpuViaD3D12Direct.
				_d3d12DirectBuffer = _deviceWithPools.Value.CreateCommittedD3D12Buffer(bufferSize);
				_d3d12DirectAllocator = device.CreateCommandAllocator(CommandListType.Direct);
				_d3d12DirectCommandList = device.CreateCommandList(0, CommandListType.Direct, _d3d12DirectAllocator, null);
				// CreateCommandList returns a list that is already recording, so it is closed here
				// to give every later use the same closed state before it calls Reset.
				_d3d12DirectCommandList.Close();
			}
			catch
			{
				// Any failure disposes all D3D12 resources created so far, including a pipeline
				// that was already built.
				DisposeD3D12NativeComputeResources();
			}
		}

		/// <summary>
		/// Rebuilds the constant block from the filter and the input size, with BatchOffset and the
		/// physical dimensions set to zero, and copies its raw bytes into the mapped upload buffer.
		/// </summary>
		private unsafe void UpdateD3D12Parameters(VideoNormalizationFilter normalizationFilter)
		{
			if (_d3d12ConstantBuffer == null)
				return;

			_d3d12Parameters = new D3D12BgraToTensorPipeline.Parameters
			{
				Subtract = new Vector4(
					normalizationFilter.Subtract.X,
					normalizationFilter.Subtract.Y,
					normalizationFilter.Subtract.Z,
					normalizationFilter.Subtract.W),
				Divide = new Vector4(
					normalizationFilter.Divide.X,
					normalizationFilter.Divide.Y,
					normalizationFilter.Divide.Z,
					normalizationFilter.Divide.W),
				InputSizeX = (uint)_inputMediaType.Size.Width,
				InputSizeY = (uint)_inputMediaType.Size.Height,
				BatchSize = (uint)BatchSize,
				BatchOffset = 0,
				PhysicalWidth = 0,
				PhysicalHeight = 0,
				Padding1 = 0,
				Padding2 = 0
			};

			IntPtr mapped = _d3d12ConstantBuffer.Map(0);
			// The struct is pinned so its bytes can be copied directly. The copy length is the
			// marshalled size of the struct.
			fixed (D3D12BgraToTensorPipeline.Parameters* p = &_d3d12Parameters)
			{
				System.Buffer.MemoryCopy(p, mapped.ToPointer(),
					Marshal.SizeOf<D3D12BgraToTensorPipeline.Parameters>(),
					Marshal.SizeOf<D3D12BgraToTensorPipeline.Parameters>());
			}
			_d3d12ConstantBuffer.Unmap(0);
		}

		public void UpdateParameters(VideoNormalizationFilter normalizationFilter)
		{
			// The height of each image is the total output height divided by the batch size. For
			// example, a height of 3072 with a batch of 4 gives 768.
			var outputSize = new Vector2(_compute.OutputMediaType.Size.Width, _compute.OutputMediaType.Size.Height / (float)BatchSize);
			_compute.UpdateParameters(outputSize, (uint)BatchSize,
				new Vector4(normalizationFilter.Subtract.X, normalizationFilter.Subtract.Y, normalizationFilter.Subtract.Z, normalizationFilter.Subtract.W),
				new Vector4(normalizationFilter.Divide.X, normalizationFilter.Divide.Y, normalizationFilter.Divide.Z, normalizationFilter.Divide.W));

			// Each helper returns early when its path was never created, so calling this at any
			// time is harmless.
			UpdateTexturePassParameters(normalizationFilter);
			UpdateD3D12Parameters(normalizationFilter);
			UpdateCudaComputePassParameters(normalizationFilter);
		}

		private void UpdateTexturePassParameters(VideoNormalizationFilter normalizationFilter)
		{
			if (_texturePasses == null)
				return;

			var inputSize = new Vector2(_inputMediaType.Size.Width, _inputMediaType.Size.Height);
			var subtract = new Vector4(normalizationFilter.Subtract.X, normalizationFilter.Subtract.Y, normalizationFilter.Subtract.Z, normalizationFilter.Subtract.W);
			var divide = new Vector4(normalizationFilter.Divide.X, normalizationFilter.Divide.Y, normalizationFilter.Divide.Z, normalizationFilter.Divide.W);

			foreach (var pass in _texturePasses)
			{
				pass.UpdateParameters(inputSize, pass.BatchSize, subtract, divide);
			}
		}

		public IntPtr? ProcessToGpu(DeviceContext deviceContext, IEffectTexture[] effectTextures)
		{
			// Returns null when the aliased path is unavailable, without touching the device.
			if (!IsZeroCopyAvailable || _wrappedD3D11Texture == null || _d3d12OutputBuffer == null || _texturePasses == null)
				return null;

			ArgumentOutOfRangeException.ThrowIfNotEqual(effectTextures.Length, BatchSize, "effectTextures.Length");
			// The wrapped texture is acquired before the D3D11 passes write to it and released in
			// finally even if a pass throws. The fence is signalled only after the release.
			_deviceWithPools.Value.AcquireWrappedResources(new SharpDX.Direct3D11.Resource[] { _wrappedD3D11Texture });
			try
			{
				// The passes consume consecutive slices of the input. For example, passes of size
				// 16 and 4 take indices 0 to 15 and then 16 to 19; Array.Copy throws if the pass
				// sizes add up to more than the array holds.
				int inputOffset = 0;
				foreach (var texturePass in _texturePasses)
				{
					int passBatchSize = (int)texturePass.BatchSize;
					var passTextures = new IEffectTexture[passBatchSize];
					Array.Copy(effectTextures, inputOffset, passTextures, 0, passBatchSize);

					texturePass.SetInput(passTextures);
					texturePass.RenderPass(deviceContext);

					inputOffset += passBatchSize;
				}
			}
			finally
			{
				_deviceWithPools.Value.ReleaseWrappedResources(new SharpDX.Direct3D11.Resource[] { _wrappedD3D11Texture });
			}

			LastDirectFenceValue = _deviceWithPools.Value.SignalDirectFence();

			// Returns the native pointer of the D3D12 buffer that shares memory with the texture
			// the passes wrote.
			return _d3d12OutputBuffer.NativePointer;
		}

		public bool ProcessToCudaSharedBuffer(DeviceContext deviceContext, IEffectTexture[] effectTextures, bool skipFlush = false)
		{
			// Returns false when the shared-buffer path is unavailable.
			if (!IsCudaSharedBufferAvailable || _cudaComputePasses == null)
				return false;

			ArgumentOutOfRangeException.ThrowIfNotEqual(effectTextures.Length, BatchSize, "effectTextures.Length");

			int inputOffset = 0;
			foreach (var pass in _cudaComputePasses)
			{
				int passBatchSize = (int)pass.BatchSize;
				var passTextures = new IEffectTexture[passBatchSize];
				Array.Copy(effectTextures, inputOffset, passTextures, 0, passBatchSize);
				pass.SetInput(passTextures);
				pass.RenderPass(deviceContext);
				inputOffset += passBatchSize;
			}

			// With skipFlush set, submitting the commands is left to the caller.
			if (!skipFlush)
				deviceContext.Flush();

			return true;
		}

		public Ref<NativeImage> ProcessToCpu(DeviceContext deviceContext, IEffectTexture[] effectTextures)
		{
			ArgumentOutOfRangeException.ThrowIfNotEqual(effectTextures.Length, BatchSize, "effectTextures.Length");
			// The compute pass and the copy below run under the device-context lock, as in the
			// copy-back classes.
			lock (deviceContext)
			{
				_compute.SetInput(effectTextures);
				_compute.Render(deviceContext);
			}

			// The staging buffer is CPU-readable and as large as the compute output, so the copy
			// below moves the whole tensor.
			var description = new BufferDescription
			{
				BindFlags = BindFlags.None,
				CpuAccessFlags = CpuAccessFlags.Read,
				OptionFlags = ResourceOptionFlags.None,
				SizeInBytes = _compute.OutputBuffer.Description.SizeInBytes,
				Usage = ResourceUsage.Staging
			};
			// The staging buffer is taken from the device pool by its description and handed to
			// the returned image.
			Ref<Buffer> stagingBuffer = _deviceWithPools.Value.StagingBufferPool.GetObject(description);
			lock (deviceContext)
			{
				deviceContext.CopySubresourceRegion(_compute.OutputBuffer, 0, new ResourceRegion(0, 0, 0, _compute.OutputBuffer.Description.SizeInBytes, 1, 1), stagingBuffer.Value, 0);
			}

			// The image reads through the device's immediate context rather than the context that
			// was passed in.
			Ref<NativeImage> image = ((NativeImage)new DxBufferNativeImage(OutputMediaType, _deviceWithPools.Value.Device.ImmediateContext, _compute.OutputImageSize, OutputMediaType.ImageFormat.PixelFormat, stagingBuffer)).OwnWithDep(_deviceWithPools);
			return image;
		}

		public long ProcessToGpuAsyncD3D12(EffectTextureD3D12[] effectTextures, AsyncComputeDispatcher dispatcher)
		{
			// Returns 0 when the native D3D12 path or the aliased output buffer is missing.
			// Otherwise it returns whatever DispatchAndSignal returns.
			if (!IsD3D12NativeComputeAvailable || _d3d12Pipeline == null || _d3d12OutputBuffer == null || _d3d12ConstantBuffer == null)
				return 0;

			ArgumentOutOfRangeException.ThrowIfNotEqual(effectTextures.Length, BatchSize, "effectTextures.Length");

			var inputTextures = new SharpDX.Direct3D12.Resource[effectTextures.Length];
			for (int i = 0; i < effectTextures.Length; i++)
			{
				inputTextures[i] = effectTextures[i].D3D12Texture;
			}

			// Uses 8x8 thread groups with ceiling division and one Z slice per image. For example,
			// 1920x1080 gives 240 x 135 groups.
			int dispatchX = (int)(_d3d12Parameters.InputSizeX + 7) / 8;
			int dispatchY = (int)(_d3d12Parameters.InputSizeY + 7) / 8;
			int dispatchZ = BatchSize;

			// The lambda captures the input array, the aliased output buffer and the constant
			// buffer. The dispatcher supplies the command list to record into.
			return dispatcher.DispatchAndSignal(commandList =>
			{
				_d3d12Pipeline!.RecordDispatch(
					commandList, inputTextures, _d3d12OutputBuffer!,
					_d3d12ConstantBuffer!, dispatchX, dispatchY, dispatchZ);
			});
		}

		public IntPtr? ProcessToGpuViaD3D12Direct(EffectTextureD3D12[] effectTextures)
		{
			if (!IsD3D12NativeComputeAvailable || _d3d12Pipeline == null || _d3d12DirectBuffer == null ||
				_d3d12ConstantBuffer == null || _d3d12DirectAllocator == null || _d3d12DirectCommandList == null)
			{
				return null;
			}

			ArgumentOutOfRangeException.ThrowIfNotEqual(effectTextures.Length, BatchSize, "effectTextures.Length");

			var inputTextures = new SharpDX.Direct3D12.Resource[effectTextures.Length];
			for (int i = 0; i < effectTextures.Length; i++)
			{
				inputTextures[i] = effectTextures[i].D3D12Texture;
			}


			int dispatchX = (int)(_d3d12Parameters.InputSizeX + 7) / 8;
			int dispatchY = (int)(_d3d12Parameters.InputSizeY + 7) / 8;
			int dispatchZ = BatchSize;

			// The single allocator and command list are reset and rerecorded on every call.
			_d3d12DirectAllocator.Reset();
			_d3d12DirectCommandList.Reset(_d3d12DirectAllocator, null!);
			_d3d12Pipeline.RecordDispatch(
				_d3d12DirectCommandList, inputTextures, _d3d12DirectBuffer,
				_d3d12ConstantBuffer, dispatchX, dispatchY, dispatchZ);
			_d3d12DirectCommandList.Close();
			// The list is executed on the direct queue and followed by a fence signal whose value
			// callers can read from LastDirectFenceValue.
			_deviceWithPools.Value.ExecuteOnDirectQueue(_d3d12DirectCommandList);
			LastDirectFenceValue = _deviceWithPools.Value.SignalDirectFence();

			return _d3d12DirectBuffer.NativePointer;
		}

		/// <summary>
		/// Each field is nulled after it is disposed, so IsD3D12NativeComputeAvailable reads false
		/// and a second call does nothing.
		/// </summary>
		private void DisposeD3D12NativeComputeResources()
		{
			_d3d12DirectCommandList?.Dispose();
			_d3d12DirectCommandList = null;

			_d3d12DirectAllocator?.Dispose();
			_d3d12DirectAllocator = null;

			_d3d12DirectBuffer?.Dispose();
			_d3d12DirectBuffer = null;

			_d3d12Pipeline?.Dispose();
			_d3d12Pipeline = null;

			_d3d12ConstantBuffer?.Dispose();
			_d3d12ConstantBuffer = null;

			_d3d12ConstantBufferHeap?.Dispose();
			_d3d12ConstantBufferHeap = null;
		}

		public void Dispose()
		{
			// A second call returns at once. The optional paths are released first, then _compute,
			// and the device reference last.
			if (_isDisposed)
			{
				return;
			}

			_isDisposed = true;
			DisposeAliasedResources();
			DisposeD3D12NativeComputeResources();
			DisposeCudaSharedBuffer();
			_compute.Dispose();
			_deviceWithPools.Dispose();
		}

		/// <summary>
		/// Fields are disposed and cleared, so IsZeroCopyAvailable and the public properties
		/// report no resources afterwards.
		/// </summary>
		private void DisposeAliasedResources()
		{
			if (_texturePasses != null)
			{
				foreach (var pass in _texturePasses)
				{
					pass.Dispose();
				}
				_texturePasses = null;
			}

			_wrappedD3D11Texture?.Dispose();
			_wrappedD3D11Texture = null;
			_d3d12AliasedTexture?.Dispose();
			_d3d12AliasedTexture = null;
			_d3d12OutputBuffer?.Dispose();
			_d3d12OutputBuffer = null;
			_d3d12OutputHeap?.Dispose();
			_d3d12OutputHeap = null;
		}

		private void DisposeCudaSharedBuffer()
		{
			// The passes are disposed before the view and buffer they use. The CUDA setup path
			// also calls this to undo a partial setup.
			if (_cudaComputePasses != null)
			{
				foreach (var pass in _cudaComputePasses)
					pass.Dispose();
				_cudaComputePasses = null;
			}

			_cudaSharedBufferUav?.Dispose();
			_cudaSharedBufferUav = null;

			_cudaSharedBuffer?.Dispose();
			_cudaSharedBuffer = null;
		}
	}
}
