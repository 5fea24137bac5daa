/*
 * Lets CUDA read a Direct3D 11 buffer in place by registering it as a CUDA graphics resource and
 * mapping it once for the object's lifetime. TryCreate retains the device's primary CUDA context
 * and picks a stream, either its own or a shared one. It tries to build a D3D11Fence and a
 * CudaExternalSemaphore so CUDA can wait on the GPU timeline, and falls back to CPU-side waits
 * when either part fails. SyncD3D11ToCuda orders D3D11 writes before CUDA work and can copy the
 * mapped bytes into a separately allocated clean buffer. Dispose undoes creation in reverse order
 * inside a pushed primary context.
 */
using System.Runtime.InteropServices;
using MotionCatalyst.Logging;
using Win32Con = Vanara.PInvoke.Kernel32;

namespace MelraLin.Video.ML.Interop;

/// <summary>
/// Async interop between CUDA and Direct3D 11 using D3D11 Fence + CUDA External Semaphore.
/// Falls back to a context Flush, a CPU wait on a D3D11 event query and CUDA stream
/// synchronization when fences are unavailable.
///
/// Architecture:
/// - D3D11 Fence: Shared fence object, D3D11 signals when rendering complete
/// - CUDA External Semaphore: Imports D3D11 fence, CUDA waits on the GPU timeline
/// </summary>
public sealed class CudaD3D11InteropAsync : IDisposable
{
    /// <summary>
    /// Registered graphics resource; it is mapped during TryCreate and unmapped only in Dispose.
    /// </summary>
    private nint _cudaResource;
    private nint _cudaStream;
    private nint _cudaContext;
    private bool _ownsContext;
    /// <summary>
    /// True only when TryCreate created the stream itself; a caller-supplied shared stream is never
    /// destroyed here.
    /// </summary>
    private bool _ownsStream;
    private readonly int _cudaDeviceId;
    /// <summary>
    /// Null in Flush-fallback mode despite the non-nullable type; when not in fallback mode, both
    /// this and _cudaSemaphore are set.
    /// </summary>
    private readonly D3D11Fence _fence;
    private readonly CudaExternalSemaphore _cudaSemaphore;
    /// <summary>
    /// Fixed for the object's lifetime because the resource stays mapped until Dispose.
    /// </summary>
    private readonly nint _mappedPointer;
    private readonly UIntPtr _mappedSize;
    private readonly SharpDX.Direct3D11.DeviceContext _d3d11Context;
    private readonly bool _useFlushFallback;
    /// <summary>
    /// Device allocation of the same byte count as the mapped buffer, or zero if cuMemAlloc failed.
    /// </summary>
    private readonly nint _cleanBuffer;
    private readonly bool _skipD2DCopy;
    private bool _isDisposed;

    /// <summary>
    /// Only checks that CUDA can be loaded; TryCreate can still return null for fence, registration
    /// or mapping failures.
    /// </summary>
    public static bool IsSupported => CudaApi.IsCudaAvailable();

    // Returns the CUDA-mapped D3D11 buffer pointer.
    public nint MappedPointer => _mappedPointer;

    // Returns the clean buffer pointer if D2D copy is enabled, otherwise returns the mapped pointer.
    public nint CleanPointer => (!_skipD2DCopy && _cleanBuffer != nint.Zero) ? _cleanBuffer : _mappedPointer;

    public bool SkipD2DCopy => _skipD2DCopy;

    public int MappedSize => (int)_mappedSize;
    public bool IsValid => _mappedPointer != nint.Zero;

    /// <summary>Returns true if using async fence sync.</summary>
    public bool UsesFenceSync => _cudaSemaphore?.IsValid == true;

    public nint CudaStream => _cudaStream;

    private CudaD3D11InteropAsync(
        nint cudaResource,
        nint cudaStream,
        nint cudaContext,
        bool ownsContext,
        bool ownsStream,
        int cudaDeviceId,
        D3D11Fence? fence,
        CudaExternalSemaphore? cudaSemaphore,
        nint mappedPointer,
        UIntPtr mappedSize,
        SharpDX.Direct3D11.DeviceContext d3d11Context,
        bool useFlushFallback,
        nint cleanBuffer,
        bool skipD2DCopy)
    {
        _cudaResource = cudaResource;
        _cudaStream = cudaStream;
        _cudaContext = cudaContext;
        _ownsContext = ownsContext;
        _ownsStream = ownsStream;
        _cudaDeviceId = cudaDeviceId;
        _fence = fence!;
        _cudaSemaphore = cudaSemaphore!;
        _mappedPointer = mappedPointer;
        _mappedSize = mappedSize;
        _d3d11Context = d3d11Context;
        _useFlushFallback = useFlushFallback;
        _cleanBuffer = cleanBuffer;
        _skipD2DCopy = skipD2DCopy;
    }

    public static CudaD3D11InteropAsync? TryCreate(
        SharpDX.Direct3D11.Buffer d3d11Buffer,
        SharpDX.Direct3D11.Device device,
        SharpDX.Direct3D11.DeviceContext context,
        int cudaDeviceId = 0,
        nint sharedStream = 0,
        bool skipD2DCopy = false)
    {
        if (!IsSupported)
        {
            Console.WriteLine("[CUDA-ASYNC] CUDA not supported");
            return null;
        }

        nint cudaContext = nint.Zero;
        bool pushedOnOurContext = false;
        nint cudaResource = nint.Zero;
        nint cudaStream = nint.Zero;
        bool ownsStream = false;
        D3D11Fence? fence = null;
        CudaExternalSemaphore? cudaSemaphore = null;
        nint mappedPointer = nint.Zero;
        nint cleanBuffer = nint.Zero;

        try
        {
            // The retain taken here is owned by the instance (ownsContext) and released at the end
            // of Dispose.
            int result = CudaApi.CuDevicePrimaryCtxRetain(out cudaContext, cudaDeviceId);
            if (result != CudaApi.CUDA_SUCCESS)
            {
                Console.WriteLine($"[CUDA-ASYNC] CuDevicePrimaryCtxRetain failed with error {result}");
                return null;
            }

            CudaApi.CuCtxGetCurrent(out var current);
            // A context is pushed only when none is current; otherwise the registration and stream
            // calls below run in whichever context is already current.
            if (current == nint.Zero)
            {
                int pushResult = CudaApi.CuCtxPushCurrent(cudaContext);
                if (pushResult != CudaApi.CUDA_SUCCESS)
                {
                    Console.WriteLine($"[CUDA-ASYNC] CuCtxPushCurrent failed with error {pushResult}");
                    CudaApi.CuDevicePrimaryCtxRelease(cudaDeviceId);
                    return null;
                }
                pushedOnOurContext = true;
            }

            uint flags = 0;
            // Flags 0 registers the buffer with no special access hints.
            result = CudaApi.CuGraphicsD3D11RegisterResource(out cudaResource, d3d11Buffer.NativePointer, flags);
            if (result != CudaApi.CUDA_SUCCESS)
            {
                Console.WriteLine($"[CUDA-ASYNC] CuGraphicsD3D11RegisterResource failed with error {result}");
                if (pushedOnOurContext)
                    CudaApi.CuCtxPopCurrent(out _);
                CudaApi.CuDevicePrimaryCtxRelease(cudaDeviceId);
                return null;
            }

            // A zero sharedStream means the instance creates and later destroys its own stream.
            ownsStream = sharedStream == nint.Zero;
            if (ownsStream)
            {
                // A non-blocking stream does not implicitly synchronize with the legacy default
                // stream, so ordering comes only from the waits and syncs in this class.
                uint streamFlags = 1; // CU_STREAM_NON_BLOCKING
                int streamResult = CudaApi.CuStreamCreate(out cudaStream, streamFlags);
                if (streamResult != CudaApi.CUDA_SUCCESS)
                {
                    Console.WriteLine($"[CUDA-ASYNC] CuStreamCreate failed with error {streamResult}");
                    CudaApi.CuGraphicsUnregisterResource(cudaResource);
                    if (pushedOnOurContext)
                        CudaApi.CuCtxPopCurrent(out _);
                    CudaApi.CuDevicePrimaryCtxRelease(cudaDeviceId);
                    return null;
                }
            }
            else
            {
                cudaStream = sharedStream;
                Console.WriteLine($"[CUDA-ASYNC] Using shared stream: 0x{cudaStream:X}");
            }

            bool useFlushFallback = false;
            fence = D3D11Fence.TryCreate(device, context);

            if (fence == null || !fence.IsValid)
            {
                Console.WriteLine("[CUDA-ASYNC] D3D11 fence creation failed - will use Flush fallback");
                fence = null;
                useFlushFallback = true;
            }

            if (fence != null)
            {
                // The semaphore is bound to the same stream that the clean-buffer copy uses, so
                // the queued wait precedes that copy.
                cudaSemaphore = CudaExternalSemaphore.TryCreate(fence.SharedHandle, cudaStream);
                if (cudaSemaphore == null || !cudaSemaphore.IsValid)
                {
                    Console.WriteLine("[CUDA-ASYNC] CUDA external semaphore creation failed - will use Flush fallback");
                    // A fence that CUDA cannot wait on is useless here, so both are dropped and
                    // the CPU-side fallback is used instead.
                    fence.Dispose();
                    fence = null;
                    cudaSemaphore = null;
                    useFlushFallback = true;
                }
            }

            var resources = new[] { cudaResource };
            // The resource is mapped once here, not per frame; the mapped pointer stays valid
            // until Dispose unmaps it.
            int mapResult = CudaApi.CuGraphicsMapResources(1, resources, cudaStream);
            if (mapResult != CudaApi.CUDA_SUCCESS)
            {
                Console.WriteLine($"[CUDA-ASYNC] Initial CuGraphicsMapResources failed with error {mapResult}");
                cudaSemaphore?.Dispose();
                fence?.Dispose();
                if (ownsStream && cudaStream != nint.Zero)
                    CudaApi.CuStreamDestroy(cudaStream);
                CudaApi.CuGraphicsUnregisterResource(cudaResource);
                if (pushedOnOurContext)
                    CudaApi.CuCtxPopCurrent(out _);
                CudaApi.CuDevicePrimaryCtxRelease(cudaDeviceId);
                return null;
            }

            int ptrResult = CudaApi.CuGraphicsResourceGetMappedPointer(
                out mappedPointer, out var size, cudaResource);
            if (ptrResult != CudaApi.CUDA_SUCCESS)
            {
                Console.WriteLine($"[CUDA-ASYNC] CuGraphicsResourceGetMappedPointer failed with error {ptrResult}");
                CudaApi.CuGraphicsUnmapResources(1, resources, cudaStream);
                cudaSemaphore?.Dispose();
                fence?.Dispose();
                if (ownsStream && cudaStream != nint.Zero)
                    CudaApi.CuStreamDestroy(cudaStream);
                CudaApi.CuGraphicsUnregisterResource(cudaResource);
                if (pushedOnOurContext)
                    CudaApi.CuCtxPopCurrent(out _);
                CudaApi.CuDevicePrimaryCtxRelease(cudaDeviceId);
                return null;
            }

            // Allocate clean buffer; on failure the mapped pointer is used directly
            int memAllocResult = CudaApi.CuMemAlloc(out cleanBuffer, (nuint)size);
            if (memAllocResult != CudaApi.CUDA_SUCCESS)
            {
                Console.WriteLine($"[CUDA-ASYNC] cuMemAlloc for clean buffer failed (error {memAllocResult}), will use mapped pointer directly");
                cleanBuffer = nint.Zero;
            }
            else
            {
                Console.WriteLine($"[CUDA-ASYNC] Allocated clean buffer: 0x{cleanBuffer:X}, size: {size}");
            }

            string syncModel = useFlushFallback ? "Flush fallback" : "fence sync";
            // skipD2DCopy wins over the clean buffer: with it set, the log reports zero-copy even
            // when the allocation above succeeded.
            string bufferModel = skipD2DCopy ? "true zero-copy (skip D2D)" : (cleanBuffer != nint.Zero ? "D2D copy" : "direct mapped");
            Console.WriteLine($"[CUDA-ASYNC] SUCCESS - pointer: 0x{mappedPointer:X}, size: {size}, sync: {syncModel}, buffer: {bufferModel}");
            Log.Video.Info($"CUDA-D3D11 async interop created: pointer 0x{mappedPointer:X}, size {size}, sync: {syncModel}, buffer: {bufferModel}");

            // ownsContext is always true because the primary-context retain above succeeded on
            // this path.
            return new CudaD3D11InteropAsync(
                cudaResource, cudaStream, cudaContext, ownsContext: true,
                ownsStream, cudaDeviceId, fence, cudaSemaphore,
                mappedPointer, size, context, useFlushFallback, cleanBuffer, skipD2DCopy);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[CUDA-ASYNC] Exception: {ex.Message}");
            Log.Video.Debug(ex, "Failed to create async CUDA-D3D11 interop");
            // Cleanup runs in reverse order of creation, and each step runs only if its stage was
            // reached before the exception.
            if (cleanBuffer != nint.Zero)
                CudaApi.CuMemFree(cleanBuffer);
            cudaSemaphore?.Dispose();
            fence?.Dispose();
            // Unmap is attempted only when mapping had produced a pointer.
            if (mappedPointer != nint.Zero && cudaResource != nint.Zero)
            {
                var resources = new[] { cudaResource };
                CudaApi.CuGraphicsUnmapResources(1, resources, cudaStream);
            }
            if (ownsStream && cudaStream != nint.Zero)
                CudaApi.CuStreamDestroy(cudaStream);
            if (cudaResource != nint.Zero)
                CudaApi.CuGraphicsUnregisterResource(cudaResource);
            if (pushedOnOurContext)
                CudaApi.CuCtxPopCurrent(out _);
            // A non-zero context means the retain succeeded, so its matching release is needed.
            if (cudaContext != nint.Zero)
                CudaApi.CuDevicePrimaryCtxRelease(cudaDeviceId);
            return null;
        }
    }

    /// <summary>
    /// Signal D3D11 side that writes are complete. Call this after all rendering to the buffer.
    /// </summary>
    /// <returns>The fence value to wait on, or 0 without a fence</returns>
    public ulong SignalD3D11Complete()
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);

        // Fence values start at 1, so the 0 returned without a fence never matches a real signal.
        return _fence?.Signal() ?? 0;
    }

    /// <summary>
    /// Queue a CUDA wait until the D3D11 fence value is reached, using hardware fence sync.
    /// </summary>
    /// <param name="fenceValue">The fence value to wait on</param>
    /// <returns>True if the wait was queued or no semaphore is used, false on error</returns>
    public bool WaitForD3D11(ulong fenceValue)
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);

        // Without a semaphore this returns true and queues nothing, so in fallback mode the
        // Signal/Wait pair gives no ordering; SyncD3D11ToCuda is the path that waits.
        return _cudaSemaphore?.WaitAsync(fenceValue) ?? true;
    }

    /// <summary>
    /// Synchronize D3D11 writes with CUDA reads.
    /// Uses D3D11 Fence + CUDA External Semaphore when available, otherwise Flush + stream synchronize.
    ///
    /// Flow:
    /// 1. D3D11 context.Signal(fence, value)
    /// 2. D3D11 context Flush
    /// 3. CUDA cuWaitExternalSemaphoresAsync waits for value
    /// 4. Unless skipD2DCopy is set, the mapped buffer is copied into the clean buffer on the CUDA stream
    /// </summary>
    /// <param name="skipSync">If true, caller guarantees D3D11 writes are complete.</param>
    /// <returns>True if sync succeeded</returns>
    public bool SyncD3D11ToCuda(bool skipSync = false)
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);

        // This early return also skips the device-to-device copy, so CleanPointer keeps its
        // previous contents.
        if (skipSync)
        {
            return true; // Caller guarantees D3D11 writes are complete
        }

        // Without a fence, an event query makes the CPU wait for the flushed D3D11 work; stream
        // sync waits for CUDA work only.
        if (_useFlushFallback)
        {
            using (var device = _d3d11Context.Device)
            using (var query = new SharpDX.Direct3D11.Query(device, new SharpDX.Direct3D11.QueryDescription { Type = SharpDX.Direct3D11.QueryType.Event }))
            {
                // End places the event marker after all commands issued so far, and Flush submits
                // them so the polling loop waits on work that has actually reached the GPU.
                _d3d11Context.End(query);
                _d3d11Context.Flush();
                // Busy-waits on the CPU, yielding the thread each time, until the GPU passes the
                // marker.
                while (!_d3d11Context.IsDataAvailable(query))
                    Thread.Yield();
            }
            // Blocks until earlier work queued on the stream is done; its return code is ignored.
            CudaApi.CuStreamSynchronize(_cudaStream);
        }
        else
        {
            // Each call signals a new, higher fence value, and the Flush submits that signal so
            // the CUDA wait queued next can be satisfied.
            ulong fenceValue = _fence.Signal();
            _d3d11Context.Flush();

            // Only queues the wait on _cudaStream; the CPU does not block, and later work on that
            // stream runs after the fence value is reached.
            if (!_cudaSemaphore.WaitAsync(fenceValue))
            {
                return false;
            }
        }

        if (!_skipD2DCopy && _cleanBuffer != nint.Zero)
        {
            // Issued on the same stream after the wait, so it copies the finished D3D11 data; CPU
            // readers must call SynchronizeStream before relying on the clean buffer.
            int copyResult = CudaApi.CuMemcpyDtoDAsync(_cleanBuffer, _mappedPointer, _mappedSize, _cudaStream);
            if (copyResult != CudaApi.CUDA_SUCCESS)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Synchronize the CUDA stream, blocking until its queued work is finished.
    /// </summary>
    public void SynchronizeStream()
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);
        // Blocks the calling thread; the return code is ignored.
        CudaApi.CuStreamSynchronize(_cudaStream);
    }

    public void Dispose()
    {
        if (_isDisposed) return;

        try
        {
            bool pushedWeOwnContext = false;

            // This second retain and push gives the frees below a current context whatever is
            // current on the calling thread; it is balanced by the pop and release under
            // pushedWeOwnContext.
            int retainResult = CudaApi.CuDevicePrimaryCtxRetain(out var currentCtx, _cudaDeviceId);
            if (retainResult == CudaApi.CUDA_SUCCESS)
            {
                CudaApi.CuCtxPushCurrent(currentCtx);
                pushedWeOwnContext = true;
            }

            if (_cudaStream != nint.Zero)
            {
                // Waits for queued waits and copies to finish before the buffers and semaphore
                // they use are released.
                CudaApi.CuStreamSynchronize(_cudaStream);
            }

            if (_cleanBuffer != nint.Zero)
            {
                CudaApi.CuMemFree(_cleanBuffer);
            }

            _cudaSemaphore?.Dispose();
            _fence?.Dispose();

            if (_cudaResource != nint.Zero)
            {
                var resources = new[] { _cudaResource };
                // The resource is unmapped before it is unregistered.
                CudaApi.CuGraphicsUnmapResources(1, resources, _cudaStream);
                CudaApi.CuGraphicsUnregisterResource(_cudaResource);
            }

            if (_ownsStream && _cudaStream != nint.Zero)
            {
                CudaApi.CuStreamDestroy(_cudaStream);
            }

            if (pushedWeOwnContext)
            {
                CudaApi.CuCtxPopCurrent(out _);
                CudaApi.CuDevicePrimaryCtxRelease(_cudaDeviceId);
            }

            if (_ownsContext)
            {
                // Releases the retain taken in TryCreate, separate from the one taken at the top
                // of Dispose.
                CudaApi.CuDevicePrimaryCtxRelease(_cudaDeviceId);
            }
        }
        finally
        {
            // Marked disposed even if a call above throws, so a failed Dispose is never retried.
            _isDisposed = true;
        }
    }
}
