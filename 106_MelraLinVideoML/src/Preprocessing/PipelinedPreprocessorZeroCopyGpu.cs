/*
 * Splits preprocessing into BeginPreprocess and EndPreprocess over two PreprocessorZeroCopyGpu
 * instances used in round-robin order, each guarded by a one-slot semaphore. BeginPreprocess picks
 * the next slot, blocks until that slot's earlier result is released, runs the preprocess and
 * queues the result with its slot index. EndPreprocess dequeues results in FIFO order and wraps
 * each in a Ref whose final release disposes the result and frees the slot. The queue and slot
 * index are shared under _lock, while the semaphores are waited on outside it.
 */
using Microsoft.ML.OnnxRuntime;
using MotionCatalyst.Logging;
using SharpDX.Direct3D;
using SharpDX.Direct3D12;
using TelnoRen.Utilities.Ref;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Core.GPU;
using MelraLin.Video.Filtering;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.ML.Base;

namespace MelraLin.Video.ML.Preprocessing;

/// <summary>
/// Double-buffered pipelined preprocessor.
/// 
/// Each queued result carries a fence value that EndPreprocess waits on before handing the
/// result out. A buffer becomes available again once the returned result is disposed.
/// </summary>
public sealed class PipelinedPreprocessorZeroCopyGpu : IPreprocessorPipelined, IPreprocessorZeroCopy
{
    private const int BufferCount = 2;

    private readonly PreprocessorZeroCopyGpu[] _preprocessors;
    /// <summary>
    /// Each semaphore has a count of 1. It is taken in BeginPreprocess and released either when the
    /// wrapped result from EndPreprocess is disposed or when preprocessing throws, so a slot's
    /// tensor is not reused while a consumer still holds it.
    /// </summary>
    private readonly SemaphoreSlim[] _bufferAvailable;
    private readonly object _lock = new();
    private readonly Queue<CompletedPreprocessWork> _completedWork = new();
    
    /// <summary>
    /// Next slot to hand out, cycling 0, 1, 0, and so on. For example, with BufferCount 2, index 1
    /// becomes (1 + 1) % 2 = 0.
    /// </summary>
    private int _currentBufferIndex;
    private bool _isDisposed;

    public PipelinedPreprocessorZeroCopyGpu(
        IShaderCompiler shaderCompiler,
        Size modelInputSize,
        ImageFormat outputFormat,
        long[] tensorShape,
        Type tensorType,
        VideoNormalizationFilter normalizationFilter,
        DriverType driverType = DriverType.Hardware,
        AdapterIdentity? preferredIdentity = null,
        IGpuTopologyService? topology = null,
        DirectMLDevice? sharedDmlDevice = null)
    {
        _preprocessors = new PreprocessorZeroCopyGpu[BufferCount];
        _bufferAvailable = new SemaphoreSlim[BufferCount];

        for (int i = 0; i < BufferCount; i++)
        {
            _preprocessors[i] = new PreprocessorZeroCopyGpu(
                shaderCompiler, modelInputSize, outputFormat, tensorShape, tensorType, normalizationFilter,
                driverType, true, preferredIdentity, topology, sharedDmlDevice);
            _bufferAvailable[i] = new SemaphoreSlim(1, 1);
        }

        var mode = _preprocessors[0].IsAsyncComputeAvailable ? "async compute enabled" : "immediate execution mode";
        Log.Video.Debug($"Created pipelined preprocessor with {BufferCount} buffers ({mode})");
    }

    /// <summary>
    /// Only the first instance is checked because both are built from the same arguments.
    /// </summary>
    public bool IsAsyncComputeAvailable => _preprocessors.Length > 0 && _preprocessors[0].IsAsyncComputeAvailable;
    public bool IsPipeliningEnabled => true;

    public bool IsZeroCopyAvailable => _preprocessors.Length > 0 && _preprocessors[0].IsZeroCopyAvailable;

    /// <inheritdoc/>
    public void SetDmlCommandQueue(CommandQueue dmlCommandQueue)
    {
        foreach (var preprocessor in _preprocessors)
        {
            preprocessor.SetDmlCommandQueue(dmlCommandQueue);
        }
    }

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
        // This method owns the caller's array and disposes it on exit, so the preprocessor is
        // given its own shared reference.
        using var borrowedImages = images;

        int bufferIndex;
        lock (_lock)
        {
            // This counts only queued results. A result already returned by EndPreprocess but not
            // yet disposed does not cause a throw; it makes the Wait below block until the
            // consumer releases it.
            if (_completedWork.Count >= BufferCount)
            {
                throw new InvalidOperationException(
                    $"Cannot begin new preprocessing: all {BufferCount} buffers are in use. " +
                    "Call EndPreprocess to free a buffer first.");
            }

            bufferIndex = _currentBufferIndex;
            _currentBufferIndex = (_currentBufferIndex + 1) % BufferCount;
        }

        // The wait happens outside _lock, so a blocked caller does not stop EndPreprocess or the
        // count properties from taking the lock.
        _bufferAvailable[bufferIndex].Wait();

        var preprocessor = _preprocessors[bufferIndex];
        Ref<OrtValue> ortValueRef;
        try
        {
            ortValueRef = preprocessor.PreprocessAndConvertToOrtValue(images.Share(), imageProcessingTransforms);
        }
        catch
        {
            // Without this release, the slot would stay taken and the next BeginPreprocess that
            // lands on it would block forever.
            _bufferAvailable[bufferIndex].Release();
            throw;
        }
        var fenceValue = 0L; // Synchronous path
        var device = preprocessor.DeviceWithPools;

        var completedItem = new CompletedPreprocessWork(
            Result: ortValueRef,
            FenceValue: fenceValue,
            BufferIndex: bufferIndex,
            Device: device);

        lock (_lock)
        {
            _completedWork.Enqueue(completedItem);
        }
    }

    public Ref<OrtValue> EndPreprocess()
    {
        CompletedPreprocessWork work;
        lock (_lock)
        {
            if (_completedWork.Count == 0)
            {
                throw new InvalidOperationException("No pending preprocessing. Call BeginPreprocess first.");
            }
            work = _completedWork.Dequeue();
        }

        // A positive fence means GPU work may still be in flight, so the call blocks until the
        // direct queue reaches it. A failed wait is swallowed and the result is returned anyway.
        if (work.FenceValue > 0 && work.Device is not null)
        {
            try
            {
                work.Device.WaitForDirectFence(work.FenceValue);
            }
            catch (InvalidOperationException)
            {
                // If fence wait fails, the consumer model may still try to read the data
            }
        }

        var bufferIndex = work.BufferIndex;
        var semaphore = _bufferAvailable[bufferIndex];
        var resultRef = work.Result;
        
        // The returned Ref exposes the same OrtValue, but its counter holds the original Ref and
        // the slot's semaphore. When the last reference is released, the result is disposed and
        // then the slot is freed for a later BeginPreprocess.
        return new Ref<OrtValue>(resultRef.Value, ReferenceCounterNonPoolingGeneric.Create(resultRef.Value, (resultRef, semaphore), static (_, state) =>
        {
            state.resultRef.Dispose();
            state.semaphore.Release();
        }), false);
    }

    public Ref<OrtValue> PreprocessAndConvertToOrtValue(Ref<NativeImage> image, ImageProcessingTransforms imageProcessingTransforms)
    {
        using var borrowedImage = image;
        // The non-pipelined overloads bypass the queue and the semaphores and run synchronously on
        // the first preprocessor.
        return _preprocessors[0].PreprocessAndConvertToOrtValue(image.Share(), imageProcessingTransforms);
    }

    public Ref<OrtValue> PreprocessAndConvertToOrtValue(RefArray<NativeImage> images, ImageProcessingTransforms[] imageProcessingTransforms)
    {
        using var borrowedImages = images;
        return _preprocessors[0].PreprocessAndConvertToOrtValue(images.Share(), imageProcessingTransforms);
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            lock (_lock)
            {
                // Results that were queued but never handed out have no consumer to release them,
                // so they are disposed here and their slots released.
                while (_completedWork.Count > 0)
                {
                    var work = _completedWork.Dequeue();
                    if (work.FenceValue > 0 && work.Device is not null)
                    {
                        try
                        {
                            work.Device.WaitForDirectFence(work.FenceValue);
                        }
                        catch (InvalidOperationException)
                        {
                            // Ignore
                        }
                    }
                    work.Dispose();
                    _bufferAvailable[work.BufferIndex].Release();
                }
            }

            // Taking every slot blocks until each result already returned by EndPreprocess has
            // been disposed, so the preprocessors are not torn down under a live tensor.
            for (int i = 0; i < BufferCount; i++)
            {
                _bufferAvailable[i].Wait();
            }

            foreach (var preprocessor in _preprocessors)
            {
                preprocessor.Dispose();
            }

            foreach (var semaphore in _bufferAvailable)
            {
                semaphore.Dispose();
            }
        }
        finally
        {
            // The flag is set even if a step throws, so a repeated Dispose returns immediately.
            _isDisposed = true;
        }
    }
}
