namespace MelraLin.Video.ML.Preprocessing;

using System;
using System.Runtime.InteropServices;
using System.Threading;
using MelraLin.Video.Core;
using MelraLin.Video.Core.GPU;
using MelraLin.Video.Filtering;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.ML.Base;
using MelraLin.Video.ML.Extensions;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using SharpDX.Direct3D12;
using SharpDX.DXGI;
using TelnoRen.Utilities.Ref;
using MelraLin.Utils.Types;
using global::MotionCatalyst.Logging;
using EffectSystem = MelraLin.Video.Filtering.DirectX.EffectSystem;

/// <summary>
/// GPU preprocessor with zero-copy optimization.
///
/// Primary path (IsZeroCopyAvailable == true):
///   GPU preprocessing → D3D12 output buffer → DML direct wrap → OrtValue
///   No CPU memcpy.
///
/// Fallback path (no DML command queue wired):
///   GPU preprocessing → copy D3D11 tensor to staging → Map → CPU array
///   → OrtValue (copies data again)
/// </summary>
public sealed partial class PreprocessorZeroCopyGpu : IPreprocessorZeroCopy
{
    private readonly VideoEffectsRendererGpu[] _effectChains;
    private readonly IShaderCompiler _shaderCompiler;
    private readonly long[] _tensorShape;
    private readonly Type _tensorType;
    private readonly Ref<DeviceWithPools> _deviceWithPools;
    private readonly GpuTensorOutputZeroCopy _tensorOutput;
    private readonly int _batchSize;
    private readonly bool _useD3D12Textures;
    private readonly AsyncComputeDispatcher? _asyncDispatcher;

    // DML zero-copy: OrtApi function pointers + current buffer allocation state
    private readonly OrtDmlApi? _dmlApi;
    private nint _currentDmlAllocation;
    private nint _cachedD3D12ResourcePtr;

    // D3D12 command queue for cross-queue barrier synchronization.
    // Set via SetDmlCommandQueue() after ORT session creation.
    private CommandQueue? _dmlCommandQueue;
    private CommandAllocator? _barrierAllocator;
    private GraphicsCommandList? _barrierCommandList;

    // Completion tracking for the barrier command list.
    //
    // Each barrier submission needs an allocator and a command list that are no longer
    // executing on the GPU before they are reset. Resetting a command allocator while the
    // GPU may still be reading commands from the list previously recorded into it is a
    // Direct3D 12 usage violation.
    //
    // Fence.Signal is ordered after the command lists executed before it, so signalling a
    // monotonically increasing value after each resubmission lets the next submission wait,
    // on the CPU, until the previous one has completed on the GPU.
    // See https://learn.microsoft.com/en-us/windows/win32/api/d3d12/nf-d3d12-id3d12fence-signal
    private Fence? _barrierCompletionFence;
    private DmlBarrierCompletion? _barrierCompletion;

    // Once a barrier submission times out the GPU may still be executing it, so the barrier
    // resources must not be disposed. They are intentionally leaked for the lifetime of the
    // process; re-allocating around a permanently wedged GPU would only leak more.
    private bool _undrainedGpuWork;

    // Guards resubmission. The barrier command list, allocator and fence form a single shared
    // resource, so only one submission may run at a time.
    private readonly Lock _barrierLock = new();

    private DmlBarrierMode _barrierMode = DmlBarrierMode.TransitionOnly;

    public PreprocessorZeroCopyGpu(
        IShaderCompiler shaderCompiler,
        Size modelInputSize,
        ImageFormat outputFormat,
        long[] tensorShape,
        Type tensorType,
        VideoNormalizationFilter normalizationFilter,
        SharpDX.Direct3D.DriverType driverType = SharpDX.Direct3D.DriverType.Hardware,
        bool useD3D12Textures = false,
        AdapterIdentity? preferredIdentity = null,
        IGpuTopologyService? topology = null,
        DirectMLDevice? sharedDmlDevice = null)
    {
        // The batch size is the first dimension of the tensor shape, for example a shape of
        // {4,3,224,224} gives 4 slots. Every call must supply exactly this many images.
        _batchSize = (int)tensorShape[0];
        _effectChains = new VideoEffectsRendererGpu[_batchSize];

        if (sharedDmlDevice is not null)
        {
            // Use the D3D12 device shared with DirectML so that DML can wrap buffers created on our device.
            Log.Video.Info(
                "DML zero-copy preprocessor: sharing D3D12 device with ORT DML EP");
            var dmlCmdQueue = sharedDmlDevice.Device12.CreateCommandQueue(
                new CommandQueueDescription(CommandListType.Direct));
            // DeviceWithPools is given the queue and presumably holds its own reference to it, so
            // the local handle is released straight away.
            _deviceWithPools = new DeviceWithPools(sharedDmlDevice.Device12, dmlCmdQueue).Own();
            dmlCmdQueue.Dispose();
        }
        else
        {
            // Fallback: create our own device.
            if (preferredIdentity is not null)
            {
                Log.Video.Info($"DML preprocessor using adapter: {preferredIdentity}");
            }
            _deviceWithPools = DeviceFactory.CreateWithPools(
                driverType: driverType,
                flags: SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport,
                pool: false,
                tryD3D12First: true,
                identity: preferredIdentity);
        }
        _shaderCompiler = shaderCompiler;
        _tensorShape = tensorShape;
        _tensorType = tensorType;

        // Only use D3D12 textures if the device actually supports them
        _useD3D12Textures = (useD3D12Textures || sharedDmlDevice is not null) && _deviceWithPools.Value.SupportsZeroCopy;

        var imageMediaType = new ImageMediaType(
            imageFormat: outputFormat,
            size: modelInputSize);

        _tensorOutput = new GpuTensorOutputZeroCopy(
            _deviceWithPools.Share(),
            imageMediaType,
            outputFormat,
            _shaderCompiler,
            normalizationFilter,
            (uint)_batchSize,
            enableCudaSharedBuffer: false);

        // Query DML OrtApi function pointers (needed for the D3D12 DML-wrap zero-copy path).
        if (_tensorOutput.IsZeroCopyAvailable || _tensorOutput.IsD3D12NativeComputeAvailable)
        {
            if (sharedDmlDevice is not null)
            {
                // Reuse the API pointer already held by the shared DirectML device.
                _dmlApi = sharedDmlDevice.DmlApi;
            }
            else
            {
                try
                {
                    // The requested API version is 19. Any failure, whether an exception or a null
                    // pointer, leaves _dmlApi unset, and IsZeroCopyAvailable is then false.
                    OrtHacks.VerifySuccess(OrtHacks.OrtGetExecutionProviderApi("DML", 19, out var dmlApiPtr));
                    if (dmlApiPtr != IntPtr.Zero)
                    {
                        _dmlApi = Marshal.PtrToStructure<OrtDmlApi>(dmlApiPtr);
                    }
                }
                catch
                {
                    // DML API not available — zero-copy path will fall back to the CPU path
                }
            }
        }

        // Initialize async dispatcher for pipelined compute execution
        if (_useD3D12Textures && _tensorOutput.IsD3D12NativeComputeAvailable && _deviceWithPools.Value.SupportsAsyncCompute)
        {
            try
            {
                // bufferCount is 2, which limits how many compute submissions can be
                // pipelined. If construction fails the dispatcher stays null and
                // IsAsyncComputeAvailable reports false.
                _asyncDispatcher = new AsyncComputeDispatcher(_deviceWithPools.Value, bufferCount: 2);
            }
            catch
            {
                // Fall back to sync execution
            }
        }
    }

    /// <summary>
    /// Wire the D3D12 command queue used by DML inference for GPU-side synchronization.
    /// Must be called after ORT session creation. Without cross-queue synchronization, DML
    /// may read the D3D12 output buffer before the preprocessing work finishes writing it.
    /// </summary>
    public void SetDmlCommandQueue(CommandQueue dmlCommandQueue)
    {
        Log.Video.Debug("DML zero-copy: wiring DML command queue for cross-queue barrier synchronization");
        SetDmlCommandQueue(dmlCommandQueue, DmlBarrierMode.TransitionOnly);
    }

    /// <summary>
    /// Wires the inference queue and selects how the D3D12 output buffer is handed over.
    /// Ordinary callers use the <see cref="SetDmlCommandQueue(CommandQueue)"/> overload.
    /// </summary>
    internal void SetDmlCommandQueue(CommandQueue dmlCommandQueue, DmlBarrierMode barrierMode)
    {
        ArgumentNullException.ThrowIfNull(dmlCommandQueue);

        // The mode is stored before the lock is taken, so a submission already under way may
        // record barriers for the new mode.
        _barrierMode = barrierMode;

        using var _ = _barrierLock.EnterScope();

        // Old resources are released first, and this may block for up to the timeout. Re-wiring
        // therefore never leaves two allocators alive for one queue.
        ReleaseBarrierResources();
        _dmlCommandQueue = dmlCommandQueue;

        // A single command allocator can only service one command list that is in flight at a
        // time, so each resubmission resets the allocator and reuses the list rather than
        // creating a fresh allocator per submission.
        var device12 = _deviceWithPools.Value.Device12;
        if (device12 is not null)
        {
            try
            {
                _barrierAllocator = device12.CreateCommandAllocator(CommandListType.Direct);
                _barrierCommandList = device12.CreateCommandList(
                    0, CommandListType.Direct, _barrierAllocator, null);
                // The list is created in recording state. Closing it here lets every submission
                // follow the same Reset, record, Close pattern.
                _barrierCommandList.Close(); // Must be in closed state before first reuse.

                _barrierCompletionFence = device12.CreateFence(0, FenceFlags.None);
                _barrierCompletion = new DmlBarrierCompletion(new D3D12BarrierFence(_barrierCompletionFence));
            }
            catch (Exception ex)
            {
                Log.Video.Warn(ex,
                    "DML zero-copy: could not allocate barrier command list; cross-queue sync will be skipped");
                _barrierAllocator?.Dispose(); _barrierAllocator = null;
                _barrierCommandList?.Dispose(); _barrierCommandList = null;
                _barrierCompletionFence?.Dispose(); _barrierCompletionFence = null;
                _barrierCompletion?.Dispose(); _barrierCompletion = null;
                // Clearing the queue forces TryCreateGpuOrtValue onto the CPU path, because a GPU
                // value would have no cross-queue sync.
                _dmlCommandQueue = null;
            }
        }
    }

    // ------------------------------------------------------------------
    //  Barrier completion tracking
    // ------------------------------------------------------------------

    /// <summary>
    /// Generous on purpose: the point of the timeout is to turn a fence bug into a recoverable
    /// warning rather than a hang, not to polish latency, so any ceiling comfortably above
    /// worst-case model init is acceptable.
    /// </summary>
    private static readonly TimeSpan BarrierCompletionTimeout = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Disposes the barrier resources once the GPU has drained.
    ///
    /// Returns false when the in-flight barrier did not complete within
    /// <see cref="BarrierCompletionTimeout"/>. GPU work may still be executing, so the command
    /// list, allocator and fence are deliberately leaked rather than disposed: releasing a
    /// resource that is still referenced by a submitted command list is worse than the leak.
    /// </summary>
    private bool ReleaseBarrierResources()
    {
        var completion = _barrierCompletion;
        // A null tracker means nothing was ever submitted, so disposal needs no wait. With a
        // tracker this can block for up to the full timeout.
        var safeToDispose = completion is null || completion.WaitForCompletion(BarrierCompletionTimeout);

        if (safeToDispose)
        {
            _barrierCommandList?.Dispose();
            _barrierAllocator?.Dispose();
            _barrierCompletionFence?.Dispose();
            _barrierCompletion?.Dispose();
        }
        else
        {
            // This flag is set once and never cleared here. The resources are only dropped from
            // the fields, not freed, so a later rewire starts over with fresh objects.
            _undrainedGpuWork = true;
            Log.Video.Warn(
                "DML zero-copy barrier: completion fence never completed, so the GPU may be "
                + "deadlocked. Keeping the barrier allocator, command list and fence alive "
                + "because releasing them while GPU work may still read them is a Direct3D 12 "
                + "violation.");
        }

        // The fields are nulled on both branches, so the submit path will see the queue as unwired
        // until SetDmlCommandQueue succeeds again.
        _barrierCommandList = null;
        _barrierAllocator = null;
        _barrierCompletionFence = null;
        _barrierCompletion = null;
        _dmlCommandQueue = null;
        return safeToDispose;
    }

    /// <summary>
    /// This requires both a dispatcher and native compute, so the dispatcher alone is not enough.
    /// </summary>
    public bool IsAsyncComputeAvailable => _asyncDispatcher is not null && _tensorOutput.IsD3D12NativeComputeAvailable;

    /// <summary>
    /// True when the DML zero-copy path can be used: D3D12 buffer + DML API available.
    /// When true, PreprocessAndConvertToOrtValue() tries to return a GPU-side OrtValue with no CPU readback.
    /// When false, falls back to a CPU array + OrtValue.
    /// </summary>
    public bool IsZeroCopyAvailable =>
        (_tensorOutput.IsD3D12NativeComputeAvailable || _tensorOutput.IsZeroCopyAvailable) &&
        _dmlApi.HasValue;

    internal DeviceWithPools DeviceWithPools => _deviceWithPools.Value;

    /// <summary>Number of barrier command lists submitted since they were wired.</summary>
    internal long BarrierSubmissionCount => _barrierCompletion?.PendingValue ?? 0L;

    /// <summary>
    /// Main preprocessing entry point.
    /// Returns an OrtValue backed by GPU memory when zero-copy is available,
    /// or a CPU-backed OrtValue otherwise.
    /// </summary>
    public Ref<OrtValue> PreprocessAndConvertToOrtValue(
        Ref<NativeImage> image,
        ImageProcessingTransforms processingTransforms) =>
        PreprocessAndConvertToOrtValue(
            new RefArray<NativeImage>([image]),
            [processingTransforms]);

    public Ref<OrtValue> PreprocessAndConvertToOrtValue(
        RefArray<NativeImage> images,
        ImageProcessingTransforms[] imageProcessingTransforms)
    {
        using var imagesTran = images;
        // The images are disposed through imagesTran even when this check throws.
        System.ArgumentOutOfRangeException.ThrowIfNotEqual(_batchSize, images.Length, nameof(_batchSize));

        // Ensure effect chains exist for each slot.
        for (int i = 0; i < _batchSize; i++)
        {
            // Effect chains are built lazily on the first call and then reused per slot. Slot i
            // always renders image i.
            if (_effectChains[i] is null)
            {
                if (_useD3D12Textures)
                {
                    var deviceContext = VideoEffectsRendererGpu.CreateDeviceContext(_deviceWithPools.Value.Device, useDeferredContext: false);
                    _effectChains[i] = new VideoEffectsRendererGpu(
                        _deviceWithPools.Share(),
                        deviceContext,
                        scaleToRemoveNonSquarePixels: false,
                        Format.B8G8R8A8_UNorm,
                        _shaderCompiler,
                        useD3D12Textures: true);
                }
                else
                {
                    // Use D3D11 textures instead of D3D12-backed textures.
                    // Share the per-device D3D11 device rather than minting a new one per slot.
                    _effectChains[i] = new VideoEffectsRendererGpu(
                        _deviceWithPools.ShareDevice(),
                        scaleToRemoveNonSquarePixels: false,
                        Format.B8G8R8A8_UNorm,
                        _shaderCompiler);
                }
            }
        }

        var effectTextures = new EffectSystem.IEffectTexture[images.Length];

        for (int i = 0; i < images.Length; i++)
        {
            effectTextures[i] = _effectChains[i].Render(
                images[i].Share(),
                imageProcessingTransforms[i],
                null);
        }

        // The lock on the D3D11 device serializes use of the immediate context and of the shared
        // DML allocation cache across callers.
        lock (_deviceWithPools.Value.Device)
        {
            // Primary path: zero-copy with D3D12 output buffer + DML direct wrap
            if (IsZeroCopyAvailable)
            {
                var gpuOrtValue = TryCreateGpuOrtValue(effectTextures);
                if (gpuOrtValue is not null)
                {
                    // When the GPU path returns null, execution drops through to the CPU path
                    // below under the same lock. The effect textures are reused, not rendered
                    // again.
                    return gpuOrtValue.Value;
                }
            }

            // Fallback path requires the D3D11 device context
            var deviceContext = _deviceWithPools.Value.Device.ImmediateContext;

            // Fallback: copy to staging → Map → CPU array → OrtValue
            // Used when:
            //   - DML API not available (IsZeroCopyAvailable == false)
            //   - GPU preprocessing failed or processing failed
            //   - First-frame initialization before DML command queue is set
            var processedImage = _tensorOutput.ProcessToCpu(deviceContext, effectTextures);

            using (processedImage)
            {
                return VideoFrameExtensions.ToOrtValue(processedImage, _tensorType, _tensorShape);
            }
        }
    }

    /// <summary>
    /// Attempt to create a GPU-backed OrtValue:
    ///   1. Run GPU preprocessing → D3D12 output buffer
    ///   2. Submit cross-queue barriers on the DML command queue
    ///   3. Wrap D3D12 buffer pointer with the DML allocation API
    ///   4. Create the OrtValue over that allocation (no extra copy)
    ///
    /// Returns null if any step fails, triggering the CPU fallback.
    /// </summary>
    private Ref<OrtValue>? TryCreateGpuOrtValue(EffectSystem.IEffectTexture[] effectTextures)
    {
        // DML API must be available
        if (!_dmlApi.HasValue)
        {
            return null;
        }

        // With no DML command queue wired we fall through to the CPU readback path.
        if (_dmlCommandQueue is null)
        {
            Log.Video.Trace("DML zero-copy: DML queue not wired (SetDmlCommandQueue not called); falling back to CPU path");
            return null;
        }

        // Variant A2 path: direct D3D12 compute, zero CopyResource
        if (_tensorOutput.IsD3D12NativeComputeAvailable)
        {
            return TryCreateGpuOrtValueViaD3D12Compute(effectTextures);
        }

        // Baseline D3D12 aliased-texture path
        if (_tensorOutput.IsZeroCopyAvailable && _tensorOutput.D3D12OutputBuffer is not null)
        {
            return TryCreateGpuOrtValueViaAliasedTexture(effectTextures);
        }

        return null;
    }

    /// <summary>
    /// Variant A2: Two-step GPU path using direct D3D12 compute.
    /// Step 1: Dispatch compute shader from D3D12 input texture → D3D12 output buffer.
    /// Step 2: DML-wrap the output buffer and create OrtValue. No CopyResource.
    /// </summary>
    private Ref<OrtValue>? TryCreateGpuOrtValueViaD3D12Compute(EffectSystem.IEffectTexture[] effectTextures)
    {
        if (!_dmlApi.HasValue || (_tensorOutput.D3D12DirectBuffer is null))
        {
            return null;
        }

        // Convert to concrete type
        var d3d12Textures = new EffectTextureD3D12[effectTextures.Length];
        for (int i = 0; i < effectTextures.Length; i++)
        {
            if (effectTextures[i] is not EffectTextureD3D12 d3d12)
            {
                Log.Video.Warn(
                    "Variant A2: effect texture is not D3D12-backed; falling back to aliased path");
                return null;
            }

            d3d12Textures[i] = d3d12;
        }

        // Flush D11 device context first to ensure all pending D3D11 effect processing
        // has been submitted to the GPU.
        _deviceWithPools.Value.Device.ImmediateContext.Flush();

        // Step 1: D3D12 compute shader writes directly to D3D12 output buffer
        var outputBufferPtr = _tensorOutput.ProcessToGpuViaD3D12Direct(d3d12Textures);
        if (outputBufferPtr is null)
        {
            return null;
        }

        // Insert cross-queue barriers between D3D12 compute and DML dispatch.
        SubmitCrossQueueBarriers();

        // Step 2: Wrap D3D12 output buffer with DML and create OrtValue
        return CreateOrtValueFromBuffer(outputBufferPtr.Value, _tensorOutput.OutputBufferSizeBytes);
    }

    /// <summary>
    /// Baseline: Two-step GPU path using D3D11 + aliased D3D12 texture.
    /// Step 1: ProcessToGpu writes the tensor into the D3D12 buffer.
    /// Step 2: DML-wrap the D3D12 buffer and create OrtValue.
    /// </summary>
    private Ref<OrtValue>? TryCreateGpuOrtValueViaAliasedTexture(EffectSystem.IEffectTexture[] effectTextures)
    {
        if (!_dmlApi.HasValue || (_tensorOutput.D3D12OutputBuffer is null))
        {
            return null;
        }

        var deviceContext = _deviceWithPools.Value.Device.ImmediateContext;

        var outputBufferPtr = _tensorOutput.ProcessToGpu(deviceContext, effectTextures);
        if (outputBufferPtr is null)
        {
            return null;
        }

        // Insert cross-queue barriers between D3D11 preprocessing and DML dispatch.
        SubmitCrossQueueBarriers();

        return CreateOrtValueFromBuffer(outputBufferPtr.Value, _tensorOutput.OutputBufferSizeBytes);
    }

    /// <summary>
    /// Shared helper: wrap a D3D12 buffer pointer with DML adapter and create OrtValue.
    /// </summary>
    private Ref<OrtValue>? CreateOrtValueFromBuffer(nint d3d12BufferPtr, int bufferSizeBytes)
    {
        try
        {
            // Free previous allocation if buffer changed
            if (d3d12BufferPtr != _cachedD3D12ResourcePtr)
            {
                FreeDmlAllocation();

                var hr = _dmlApi.Value.CreateGPUAllocationFromD3DResource(d3d12BufferPtr, out _currentDmlAllocation);
                OrtHacks.VerifySuccess(hr);
                _cachedD3D12ResourcePtr = d3d12BufferPtr;
            }

            // If CreateGPUAllocationFromD3DResource reports success but returns zero, this path
            // falls back to the CPU without freeing anything.
            if (_currentDmlAllocation == IntPtr.Zero)
            {
                return null;
            }

            // Create GPU OrtValue directly over the DML allocation.
            using var dmlMemInfo = new OrtMemoryInfo("DML", OrtAllocatorType.DeviceAllocator, 0, OrtMemType.Default);
            return OrtValue.CreateTensorValueWithData(
                dmlMemInfo,
                TensorBase.GetTypeInfo(_tensorType)!.ElementType,
                _tensorShape,
                _currentDmlAllocation,
                bufferSizeBytes).Own();
        }
        catch
        {
            // Any error → fall through to CPU path, free allocation on failure
            FreeDmlAllocation();
            return null;
        }
    }

    /// <summary>
    /// Insert cross-queue synchronization so that DML inference (on its own D3D12 command queue)
    /// sees up-to-date D3D12 buffer values written by the preprocessing work.
    ///
    /// The DML queue first waits on the device fence for the latest preprocessing signal, then
    /// a small D3D12 command list that contains only resource barriers is submitted on it.
    ///
    /// Allocator reuse: each submission resets the allocator and the still-closed command
    /// list, waiting first on a fence signalled after the previous submission so that
    /// neither is reset while the GPU may still be reading it. The barrier command list
    /// must stay closed between submissions. First call Reset(), record the barriers, then
    /// Close(), submit, and Signal the completion fence so the next submission can wait.
    /// </summary>
    private void SubmitCrossQueueBarriers()
    {
        if (_dmlCommandQueue is null || _barrierCommandList is null || _barrierAllocator is null
            || _barrierCompletionFence is null)
        {
            Log.Video.Trace("DML zero-copy: cross-queue barriers skipped (queue/allocator/fence not initialized)");
            return;
        }

        var deviceFence = _deviceWithPools.Value.DirectFence;
        var fenceValue = _tensorOutput.LastDirectFenceValue;
        // A fence value of zero means no preprocessing signal has been recorded yet, so there is
        // nothing for the DML queue to wait on. Submitting barriers without that wait would give
        // no ordering.
        if (deviceFence is null || fenceValue == 0)
        {
            Log.Video.Trace("DML zero-copy: cross-queue barriers skipped (preprocess fence or fence value is invalid)");
            return;
        }

        // The output buffer is whichever one DML will read from: the native-compute buffer
        // when Variant A2 produced it, the shared D3D11 buffer on the aliased path.
        var outputResource = _tensorOutput.IsD3D12NativeComputeAvailable
            ? _tensorOutput.D3D12DirectBuffer
            : _tensorOutput.D3D12OutputBuffer;
        if (outputResource is null)
        {
            return;
        }

        // The aliased texture shares backing memory with the output buffer and is needed
        // only by the modes that record an aliasing barrier.
        var aliasedResource = _tensorOutput.D3D12AliasedTexture;
        // Only the two aliasing modes read the aliased texture. With TransitionOnly a null texture
        // does not block the submission.
        var needsAliasedResource = _barrierMode is DmlBarrierMode.AliasingAndTransition or DmlBarrierMode.AliasingOnly;
        if (needsAliasedResource && aliasedResource is null)
        {
            return;
        }

        // Serializes the fence wait against the reset/record/submit below. The barrier
        // command list, its allocator and the completion fence are one shared resource, so
        // only one submission may run at a time.
        using var _ = _barrierLock.EnterScope();

        // Re-read under the lock: SetDmlCommandQueue or ReleaseBarrierResources may have run
        // between the null check above and here, and the fields are nulled together.
        var commandQueue = _dmlCommandQueue;
        var barrierCommandList = _barrierCommandList;
        var barrierAllocator = _barrierAllocator;
        if (commandQueue is null || barrierCommandList is null || barrierAllocator is null)
        {
            return;
        }

        try
        {
            // Make the DML queue wait for the compute queue to reach its latest signal.
            // This wait defines DML inference ordering after preprocessing.
            commandQueue.Wait(deviceFence, fenceValue);

            // Resetting the allocator (and, straight after, re-recording the command list)
            // while the GPU is still executing the previous submission is a Direct3D 12
            // usage violation, so block on the CPU until the prior submission's Signal
            // (ordered after those command lists) has actually been observed.
            var priorSubmissionPending = _barrierCompletion?.HasTimedOut == true;
            // HasTimedOut is read before the wait so the warning is logged once, on the first
            // timeout. Later calls return here quietly, so no barriers are recorded for as long as
            // the prior submission never completes.
            if (_barrierCompletion is not null && !_barrierCompletion.WaitForCompletion(BarrierCompletionTimeout))
            {
                if (!priorSubmissionPending)
                {
                    Log.Video.Warn(
                        $"DML zero-copy: the previous barrier command list did not complete within "
                        + $"{BarrierCompletionTimeout.TotalSeconds:0} s. Skipping the {_barrierMode} barriers "
                        + "from here on, so the output buffer is left in whatever state it holds. "
                        + "The GPU-side queue wait above still orders inference after preprocessing, "
                        + "so what is lost is the resource state change, not the ordering.");
                }
                // Returning without Reset keeps the allocator and command list untouched while the
                // GPU may still hold them. The queue Wait above has already been enqueued, so
                // ordering against preprocessing still holds.
                return;
            }

            barrierAllocator.Reset();
            // Reset() returns the list to recording state; it stays closed between submissions.
            barrierCommandList.Reset(barrierAllocator, null);

            // Record the barriers for the selected mode.
            switch (_barrierMode)
            {
                case DmlBarrierMode.AliasingAndTransition:
                    // Backing memory changes hands first, then the buffer DML is about to
                    // read is transitioned.
                    barrierCommandList.ResourceBarrierAliasing(aliasedResource!, outputResource);
                    barrierCommandList.ResourceBarrierTransition(
                        outputResource,
                        ResourceStates.Common,
                        ResourceStates.UnorderedAccess);
                    break;

                case DmlBarrierMode.AliasingOnly:
                    barrierCommandList.ResourceBarrierAliasing(aliasedResource!, outputResource);
                    break;

                case DmlBarrierMode.TransitionOnly:
                    barrierCommandList.ResourceBarrierTransition(
                        outputResource,
                        ResourceStates.Common,
                        ResourceStates.UnorderedAccess);
                    break;
            }

            barrierCommandList.Close();

            // Submit the barrier command list on the DML queue.
            // The queue wait above plus this submission gives both GPU-side ordering and
            // visibility of the buffer states to the DML command stream.
            commandQueue.ExecuteCommandList(barrierCommandList);

            // The fence and the completion tracker can be null here if barrier allocation failed
            // partway. In that case the list runs without a Signal, and later submissions have
            // nothing to wait on.
            if (_barrierCompletionFence is not null && _barrierCompletion is not null)
            {
                // Signal is ordered after the submitted command list, so a later reset of the
                // allocator cannot overtake it.
                commandQueue.Signal(_barrierCompletionFence, _barrierCompletion.ReserveNextValue());
            }
        }
        catch (Exception ex)
        {
            Log.Video.Warn(ex,
                "DML zero-copy: cross-queue barrier submission failed; inference may produce incorrect results");
        }
    }

    /// <summary>
    /// Free the current DML GPU allocation. Safe to call when allocation is zero.
    /// </summary>
    private void FreeDmlAllocation()
    {
        if (_currentDmlAllocation != IntPtr.Zero && _dmlApi is not null)
        {
            // The cached pointer is cleared along with the allocation. A null _dmlApi leaves both
            // untouched.
            _dmlApi.Value.FreeGPUAllocation(_currentDmlAllocation);
            _currentDmlAllocation = IntPtr.Zero;
            _cachedD3D12ResourcePtr = IntPtr.Zero;
        }
    }

}
