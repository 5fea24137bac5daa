using MelraLin.Utils.Types;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.Core;
using MelraLin.Video.Core.GPU;
using MelraLin.Video.ML.Base;
using MelraLin.Video.ML.Interop;
using Microsoft.ML.OnnxRuntime;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.ML.Preprocessing;

/// <summary>
/// Pipelined zero-copy CUDA preprocessor that overlaps GPU preprocessing with inference.
///
/// Uses two internal PreprocessorZeroCopyCuda instances (ping-pong buffers) cyclically
/// so two batches can be in-flight simultaneously.  Both instances share one CUDA primary
/// context and one CUDA stream.
///
/// Usage pattern:
///   preprocessor.BeginPreprocess(batch0);   // submits GPU shader + async D2D copy, returns immediately
///   preprocessor.BeginPreprocess(batch1);   // submits another batch, returns immediately
///   preprocessor.EndPreprocess() → tensor0  // waits for batch0 GPU copy, syncs CUDA stream
///   inference.Run(tensor0)
///   preprocessor.EndPreprocess() → tensor1  // waits for batch1 GPU copy, syncs CUDA stream
///   inference.Run(tensor1)
/// </summary>
public sealed class PipelinedPreprocessorZeroCopyCuda : IPreprocessorPipelined, IPreprocessorZeroCopy
{
    #region Constants

    /// <summary>
    /// At most two batches may be queued; a third BeginPreprocess before an EndPreprocess throws.
    /// </summary>
    private const int BufferCount = 2;

    #endregion

    #region Fields

    private readonly PreprocessorZeroCopyCuda[] _preprocessors;
    /// <summary>
    /// One count-1 semaphore per buffer: taken in BeginPreprocess and released only when the
    /// consumer disposes the Ref returned by EndPreprocess.
    /// </summary>
    private readonly SemaphoreSlim[] _bufferAvailable;
    private readonly Queue<CompletedCudaPreprocessWork> _completedWork = new();
    private readonly object _lock = new();

    // Single shared CUDA stream for the primary context
    private readonly nint _sharedCudaStream;
    /// <summary>
    /// True only when this instance created the stream; Dispose destroys it only then.
    /// </summary>
    private readonly bool _ownsStream;
    private readonly int _cudaDeviceId;

    /// <summary>
    /// Round-robin index of the next buffer; read and advanced under _lock.
    /// </summary>
    private int _currentBufferIndex;
    private bool _isDisposed;

    #endregion

    #region Constructor

    public PipelinedPreprocessorZeroCopyCuda(
        IShaderCompiler shaderCompiler,
        Size modelInputSize, ImageFormat outputFormat,
        long[] tensorShape, Type tensorType,
        VideoNormalizationFilter normalizationFilter,
        int cudaDeviceId = 0,
        DriverType driverType = DriverType.Hardware,
        bool skipD2DCopy = false,
        AdapterIdentity? preferredIdentity = null,
        IGpuTopologyService? topology = null)
    {
        _preprocessors = new PreprocessorZeroCopyCuda[BufferCount];
        _bufferAvailable = new SemaphoreSlim[BufferCount];
        _cudaDeviceId = cudaDeviceId;

        // Create a single shared CUDA stream so both preprocessor buffers run on
        // the same primary context stream (required for correct CUDA ordering).
        if (CudaD3D11InteropAsync.IsSupported)
        {
            // A non-blocking stream does not implicitly synchronize with the legacy default
            // stream.
            int streamResult = CudaApi.CuStreamCreate(out _sharedCudaStream, CudaApi.CU_STREAM_NON_BLOCKING);
            if (streamResult == 0)
            {
                _ownsStream = true;
                Console.WriteLine($"[CUDA-PIPELINED] Created shared CUDA stream: 0x{_sharedCudaStream:X}");
            }
            else
            {
                Console.WriteLine($"[CUDA-PIPELINED] Failed to create shared stream (error {streamResult}), each buffer will create its own");
                // A zero stream is passed as preSharedStream, and CudaStream then falls back to
                // buffer 0's stream. It also stays zero when interop is unsupported.
                _sharedCudaStream = IntPtr.Zero;
                _ownsStream = false;
            }
        }

        // Create ping-pong preprocessors, all sharing the same stream
        for (int i = 0; i < BufferCount; i++)
        {
            _preprocessors[i] = new PreprocessorZeroCopyCuda(
                shaderCompiler, modelInputSize, outputFormat,
                tensorShape, tensorType,
                normalizationFilter, cudaDeviceId, driverType,
                skipSync: false,
                sharedCudaStream: _sharedCudaStream,
                skipD2DCopy: skipD2DCopy,
                preferredIdentity: preferredIdentity,
                topology: topology);

            // Initial count 1 so the first BeginPreprocess on each buffer does not block.
            _bufferAvailable[i] = new SemaphoreSlim(1, 1);
        }

        // Status comes from buffer 0 only; both buffers are built with identical arguments.
        var zeroCopyStatus = _preprocessors[0].IsZeroCopyAvailable
            ? "CUDA zero-copy enabled"
            : "CUDA zero-copy NOT available (using CPU fallback)";
        var streamStatus = _ownsStream ? "shared stream" : "individual streams";
        global::MotionCatalyst.Logging.Log.Video.Debug($"Created pipelined CUDA preprocessor with {BufferCount} buffers ({zeroCopyStatus}, {streamStatus})");
    }

    #endregion

    #region IPreprocessorZeroCopy

    public bool IsZeroCopyAvailable => _preprocessors.Length > 0 && _preprocessors[0].IsZeroCopyAvailable;

    /// <summary>The shared CUDA stream used by both ping-pong buffers.</summary>
    public nint CudaStream => _sharedCudaStream != IntPtr.Zero
        ? _sharedCudaStream
        : (_preprocessors.Length > 0 ? _preprocessors[0].CudaStream : IntPtr.Zero);

    #endregion

    #region IPreprocessorPipelined

    public bool IsPipeliningEnabled => true;

    public bool HasPendingPreprocess
    {
        get { lock (_lock) return _completedWork.Count > 0; }
    }

    public int PendingCount
    {
        get { lock (_lock) return _completedWork.Count; }
    }

    public void BeginPreprocess(RefArray<NativeImage> images, ImageProcessingTransforms[] imageProcessingTransforms)
    {
        using (images)
        {
            int bufferIndex;
            lock (_lock)
            {
                // Counts only results not yet ended. A result handed out but not yet disposed is
                // not counted; its buffer instead blocks at the semaphore wait below.
                if (_completedWork.Count >= BufferCount)
                    throw new InvalidOperationException(
                        $"Cannot begin new preprocessing: all {BufferCount} buffers are in use. " +
                        "Call EndPreprocess to free a buffer first.");

                // The index is chosen under the lock, but the wait happens outside it, so
                // EndPreprocess and release callbacks can proceed while this thread blocks.
                bufferIndex = _currentBufferIndex;
                _currentBufferIndex = (_currentBufferIndex + 1) % BufferCount;
            }

            // Wait for this buffer to be released (EndPreprocess called + consumer released it)
            _bufferAvailable[bufferIndex].Wait();

            // Share gives the preprocessor its own reference; the using above disposes the
            // caller's.
            Ref<OrtValue> result;
            try
            {
                result = _preprocessors[bufferIndex].PreprocessAndConvertToOrtValue(images.Share(), imageProcessingTransforms);
            }
            catch
            {
                _bufferAvailable[bufferIndex].Release();
                throw;
            }

            var work = new CompletedCudaPreprocessWork(result, bufferIndex);

            lock (_lock)
            {
                // FIFO order together with the round-robin index means EndPreprocess returns
                // results in the order they were begun.
                _completedWork.Enqueue(work);
            }
        }
    }

    /// <summary>
    /// The caller must dispose the returned Ref. Until then that buffer's next BeginPreprocess and
    /// Dispose block.
    /// </summary>
    public Ref<OrtValue> EndPreprocess()
    {
        CompletedCudaPreprocessWork work;
        lock (_lock)
        {
            if (_completedWork.Count == 0)
                throw new InvalidOperationException("No pending preprocessing. Call BeginPreprocess first.");

            work = _completedWork.Dequeue();
        }

        var bufferIndex = work.BufferIndex;
        var available = _bufferAvailable[bufferIndex];

        // Return the tensor wrapped with a custom disposer that releases the buffer
        var innerRef = work.Result;
        // The disposer frees the inner result before releasing the semaphore, so a buffer is
        // reused only after its previous resources are gone.
        return new Ref<OrtValue>(innerRef.Value, ReferenceCounterNonPoolingGeneric.Create(
            innerRef.Value,
            (innerRef, available),
            (_, state) =>
            {
                // Dispose the inner Ref which calls TryClearDelegate and deletes the D3D11+CUDA resources
                state.Item1.Dispose();
                // Release the buffer semaphore so the preprocessor can reuse it
                state.Item2.Release();
            }), takeRef: false);
    }

    /// <summary>
    /// Synchronous path on buffer 0; bypasses the queue and the semaphores.
    /// </summary>
    public Ref<OrtValue> PreprocessAndConvertToOrtValue(Ref<NativeImage> image, ImageProcessingTransforms imageProcessingTransforms)
    {
        using (image)
        {
            // Delegate to buffer 0 (the "catch-up" path, no concurrency)
            return _preprocessors[0].PreprocessAndConvertToOrtValue(image.Share(), imageProcessingTransforms);
        }
    }

    /// <summary>
    /// Same as the single-image overload, for a batch.
    /// </summary>
    public Ref<OrtValue> PreprocessAndConvertToOrtValue(RefArray<NativeImage> images, ImageProcessingTransforms[] imageProcessingTransforms)
    {
        using (images)
        {
            // Delegate to buffer 0 (the "catch-up" path, no concurrency)
            return _preprocessors[0].PreprocessAndConvertToOrtValue(images.Share(), imageProcessingTransforms);
        }
    }

    #endregion

    #region IDisposable

    public void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            // Drain any pending completed work
            lock (_lock)
            {
                while (_completedWork.Count > 0)
                {
                    var pending = _completedWork.Dequeue();
                    pending.Dispose();
                    _bufferAvailable[pending.BufferIndex].Release();
                }
            }

            for (int i = 0; i < BufferCount; i++)
            {
                // Takes every buffer's semaphore, returning only once each buffer's consumer has
                // released it.
                _bufferAvailable[i].Wait(); // blocks if batch still in flight
            }

            // Preprocessors are disposed before the stream they use is destroyed.
            foreach (var preprocessor in _preprocessors)
                preprocessor.Dispose();

            // Destroy the shared CUDA stream only once (error-checked)
            if (_ownsStream && _sharedCudaStream != IntPtr.Zero)
            {
                // The stream is destroyed with the primary context current; the retain is balanced
                // by the release below. If the retain fails, the stream is not destroyed.
                if (CudaApi.CuDevicePrimaryCtxRetain(out nint ctx, _cudaDeviceId) == 0)
                {
                    CudaApi.CuCtxPushCurrent(ctx);
                    CudaApi.CuStreamDestroy(_sharedCudaStream);
                    CudaApi.CuCtxPopCurrent(out _);
                    CudaApi.CuDevicePrimaryCtxRelease(_cudaDeviceId);
                }
            }

            foreach (var sem in _bufferAvailable)
                sem.Dispose();
        }
        finally
        {
            // Set even when cleanup throws, so a second Dispose call does nothing.
            _isDisposed = true;
        }
    }

    #endregion
}

/// <summary>
/// Immutable record of a completed CUDA preprocess that is ready for inference.
/// </summary>
internal sealed record CompletedCudaPreprocessWork(Ref<OrtValue> Result, int BufferIndex) : IDisposable
{
    /// <summary>
    /// Disposes only the result; the buffer semaphore is not released here.
    /// </summary>
    public void Dispose() => Result.Dispose();
}
