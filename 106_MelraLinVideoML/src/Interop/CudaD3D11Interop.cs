/*
 * Registers a Direct3D 11 buffer with the CUDA driver so CUDA work can reach its memory without
 * copying, and owns that registration, a non-blocking CUDA stream and, when the calling thread had
 * no current context, a retained device primary context. TryCreate builds all of these in order
 * and returns null on any failure, undoing whatever steps already succeeded. Callers then bracket
 * CUDA work with Map, which yields a device pointer and size, and Unmap, which hands the buffer
 * back to Direct3D; both share the _isMapped flag and the cached pointer and size. Dispose unmaps
 * if needed, unregisters, destroys the stream and drops the retained context.
 */
using MotionCatalyst.Logging;

namespace MelraLin.Video.ML.Interop;

/// <summary>
/// Wrapper for CUDA-D3D11 interop using cuGraphicsD3D11RegisterResource (simpler than external memory)
/// This provides direct CUDA access to D3D11 buffer memory for zero-copy operation
/// </summary>
public sealed class CudaD3D11Interop : IDisposable
{
    /// <summary>
    /// Registration handle; the map and unmap calls take it wrapped in a one-element array.
    /// </summary>
    private readonly IntPtr _cudaResource;
    private readonly IntPtr _cudaStream;
    /// <summary>
    /// Zero unless TryCreate retained the primary context; with _ownsContext it decides whether
    /// Dispose pops and releases a context.
    /// </summary>
    private readonly IntPtr _cudaContext;  // Context we own (if any)
    private readonly bool _ownsContext;    // Whether we need to destroy the context
    /// <summary>
    /// Kept because the primary-context release call takes the device ordinal, not the context
    /// handle.
    /// </summary>
    private readonly int _cudaDeviceId;    // CUDA device ID for primary context

    private bool _isMapped;
    private bool _isDisposed;
    private IntPtr _mappedPointer;
    private UIntPtr _mappedSize;

    /// <summary>
    /// Calls cuInit on every read; also false when the CUDA driver library cannot be loaded, since
    /// IsCudaAvailable catches that exception.
    /// </summary>
    public static bool IsSupported => CudaApi.IsCudaAvailable();
    /// <summary>
    /// Returns Zero while unmapped, so a stale device address from an earlier mapping is never
    /// handed out.
    /// </summary>
    public IntPtr MappedPointer => _isMapped ? _mappedPointer : IntPtr.Zero;
    public int MappedSize => (int)_mappedSize;

    private CudaD3D11Interop(IntPtr cudaResource, IntPtr cudaStream, IntPtr cudaContext, bool ownsContext, int cudaDeviceId)
    {
        _cudaResource = cudaResource;
        _cudaStream = cudaStream;
        _cudaContext = cudaContext;
        _ownsContext = ownsContext;
        _cudaDeviceId = cudaDeviceId;
    }

    /// <summary>
    /// Try to create CUDA-D3D11 interop for a D3D11 buffer
    /// </summary>
    /// <param name="d3d11Buffer">The D3D11 buffer to register</param>
    /// <param name="readOnly">true if CUDA only needs to read, false if read-write</param>
    /// <returns>CudaD3D11Interop instance or null if creation fails</returns>
    public static CudaD3D11Interop TryCreate(SharpDX.Direct3D11.Buffer d3d11Buffer, bool readOnly = true, int cudaDeviceId = 0)
    {
        if (!IsSupported)
        {
            Console.WriteLine("[CUDA-DIAG] TryCreate: CUDA not supported");
            return null;
        }

        IntPtr primaryContext = IntPtr.Zero;
        bool ownsContext = false;

        try
        {
            // Check if we have a CUDA context on this thread
            var getCtxResult = CudaApi.CuCtxGetCurrent(out var currentCtx);
            Console.WriteLine($"[CUDA-DIAG] TryCreate: CuCtxGetCurrent result={getCtxResult}, ctx=0x{currentCtx:X}");
            // An existing thread context is used as is and never released by this class; only a
            // missing one triggers the retain-and-push path.
            if (currentCtx == IntPtr.Zero)
            {
                // No context on this thread - get the device's primary context
                Console.WriteLine($"[CUDA-DIAG] TryCreate: No context, retaining primary context for device {cudaDeviceId}");
                // Each successful retain adds a reference that every later failure path and
                // Dispose balance with CuDevicePrimaryCtxRelease.
                var retainResult = CudaApi.CuDevicePrimaryCtxRetain(out primaryContext, cudaDeviceId);
                if (retainResult != CudaApi.CUDA_SUCCESS)
                {
                    Console.WriteLine($"[CUDA-DIAG] TryCreate: CuDevicePrimaryCtxRetain failed with error {retainResult}");
                    return null;
                }
                ownsContext = true;
                Console.WriteLine($"[CUDA-DIAG] TryCreate: Got primary context 0x{primaryContext:X}");

                // Push it as current for this thread
                var pushResult = CudaApi.CuCtxPushCurrent(primaryContext);
                if (pushResult != CudaApi.CUDA_SUCCESS)
                {
                    Console.WriteLine($"[CUDA-DIAG] TryCreate: CuCtxPushCurrent failed with error {pushResult}");
                    // The push failed, so there is nothing to pop; only the retained reference is
                    // dropped.
                    CudaApi.CuDevicePrimaryCtxRelease(cudaDeviceId);
                    return null;
                }
                Console.WriteLine($"[CUDA-DIAG] TryCreate: Pushed primary context as current");
            }

            // Register the D3D11 buffer with CUDA
            var flags = CudaApi.CU_GRAPHICS_REGISTER_FLAGS_NONE;  // Both read and write access
            Console.WriteLine($"[CUDA-DIAG] TryCreate: Calling CuGraphicsD3D11RegisterResource with buffer=0x{d3d11Buffer.NativePointer:X}, flags={flags}");

            var registerResult = CudaApi.CuGraphicsD3D11RegisterResource(out var cudaResource, d3d11Buffer.NativePointer, flags);
            Console.WriteLine($"[CUDA-DIAG] TryCreate: CuGraphicsD3D11RegisterResource result={registerResult}");
            if (registerResult != CudaApi.CUDA_SUCCESS)
            {
                Log.Video.Debug($"Failed to register D3D11 buffer with CUDA: error {registerResult}");
                // Undo in reverse order: pop the pushed context, then drop the retained reference.
                if (ownsContext)
                {
                    CudaApi.CuCtxPopCurrent(out _);
                    CudaApi.CuDevicePrimaryCtxRelease(cudaDeviceId);
                }
                return null;
            }

            // Create a CUDA stream for async operations
            var streamResult = CudaApi.CuStreamCreate(out var cudaStream, CudaApi.CU_STREAM_NON_BLOCKING);
            if (streamResult != CudaApi.CUDA_SUCCESS)
            {
                Log.Video.Debug($"Failed to create CUDA stream: error {streamResult}");
                // The registration already succeeded, so it is removed before the context is
                // released.
                CudaApi.CuGraphicsUnregisterResource(cudaResource);
                if (ownsContext)
                {
                    CudaApi.CuCtxPopCurrent(out _);
                    CudaApi.CuDevicePrimaryCtxRelease(cudaDeviceId);
                }
                return null;
            }

            Console.WriteLine($"[CUDA-DIAG] TryCreate: SUCCESS - CUDA interop created");
            return new CudaD3D11Interop(cudaResource, cudaStream, primaryContext, ownsContext, cudaDeviceId);
        }
        catch (Exception ex)
        {
            Log.Video.Debug(ex, "Failed to create CUDA-D3D11 interop");
            // A zero primaryContext means the retain never succeeded, so there is nothing to pop
            // or release.
            if (ownsContext && primaryContext != IntPtr.Zero)
            {
                CudaApi.CuCtxPopCurrent(out _);
                CudaApi.CuDevicePrimaryCtxRelease(cudaDeviceId);
            }
            return null;
        }
    }

    /// <summary>
    /// Map the D3D11 resource for CUDA access
    /// </summary>
    public bool Map()
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);

        // Repeat calls return at once and keep the pointer and size from the first successful map.
        if (_isMapped)
            return true;

        try
        {
            var resources = new[] { _cudaResource };
            var mapResult = CudaApi.CuGraphicsMapResources(1, resources, _cudaStream);

            if (mapResult != CudaApi.CUDA_SUCCESS)
            {
                Log.Video.Debug($"Failed to map CUDA graphics resource: error {mapResult}");
                return false;
            }

            // The pointer and size stay valid only until Unmap; they are written straight into the
            // cached fields.
            var getPtrResult = CudaApi.CuGraphicsResourceGetMappedPointer(out _mappedPointer, out _mappedSize, _cudaResource);
            if (getPtrResult != CudaApi.CUDA_SUCCESS)
            {
                // Unmaps here so a resource whose pointer could not be read is not left mapped
                // while _isMapped stays false.
                CudaApi.CuGraphicsUnmapResources(1, resources, _cudaStream);
                Log.Video.Debug($"Failed to get mapped pointer: error {getPtrResult}");
                return false;
            }

            _isMapped = true;
            return true;
        }
        catch (Exception ex)
        {
            Log.Video.Debug(ex, "Failed to map CUDA-D3D11 resource");
            return false;
        }
    }

    /// <summary>
    /// Unmap the D3D11 resource (return it to D3D11)
    /// </summary>
    public void Unmap()
    {
        // Calling Unmap without a successful Map does nothing.
        if (!_isMapped)
            return;

        try
        {
            var resources = new[] { _cudaResource };
            CudaApi.CuGraphicsUnmapResources(1, resources, _cudaStream);
        }
        catch (Exception ex)
        {
            Log.Video.Debug(ex, "Failed to unmap CUDA-D3D11 resource");
        }
        finally
        {
            // The finally block clears the state even if the unmap call throws, so the object
            // counts as unmapped afterwards.
            _isMapped = false;
            _mappedPointer = IntPtr.Zero;
            _mappedSize = UIntPtr.Zero;
        }
    }

    /// <summary>
    /// Dispose resources
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            // The buffer is returned to Direct3D before its registration is removed.
            if (_isMapped)
                Unmap();

            if (_cudaResource != IntPtr.Zero)
            {
                CudaApi.CuGraphicsUnregisterResource(_cudaResource);
            }

            if (_cudaStream != IntPtr.Zero)
            {
                CudaApi.CuStreamDestroy(_cudaStream);
            }

            // Only a context that TryCreate retained and pushed is popped and released.
            if (_ownsContext && _cudaContext != IntPtr.Zero)
            {
                CudaApi.CuCtxPopCurrent(out _);
                CudaApi.CuDevicePrimaryCtxRelease(_cudaDeviceId);
            }
        }
        finally
        {
            // Set in finally so a throwing cleanup call still leaves the object disposed, and
            // later Map calls throw ObjectDisposedException.
            _isDisposed = true;
        }
    }
}
