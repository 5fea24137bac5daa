/*
 * Imports a Direct3D 11 buffer into CUDA through the external-memory API and exposes the imported
 * bytes as a plain CUDA device pointer. TryCreate retains and pushes the device's primary context,
 * reads the buffer's DXGI shared handle, and imports it as a D3D11 KMT resource of the
 * caller-given size. It then maps the whole range from offset 0 and pops the context. No
 * synchronization is done here, so callers must order D3D11 writes and CUDA reads themselves.
 * Dispose frees the mapped pointer and destroys the import.
 */
using System.Runtime.InteropServices;
using MotionCatalyst.Logging;

namespace MelraLin.Video.ML.Interop;

/// <summary>
/// CUDA External Memory interop with D3D11 buffers using cuImportExternalMemory API.
/// Uses the Driver API for context management.
/// </summary>
public sealed class CudaExternalMemoryInterop : IDisposable
{
    private nint _externalMemory;
    private nint _devicePointer;
    private nint _sharedHandle;
    /// <summary>
    /// Caller-supplied and never checked against the D3D11 buffer; it sets both the imported size
    /// and the mapped length.
    /// </summary>
    private readonly int _bufferSize;
    private bool _isDisposed;

    public static bool IsSupported => CudaApi.IsCudaAvailable();

    public nint DevicePointer => _devicePointer;
    public int BufferSize => _bufferSize;
    public bool IsValid => _devicePointer != nint.Zero;

    private CudaExternalMemoryInterop(
        nint externalMemory,
        nint devicePointer,
        nint sharedHandle,
        int bufferSize)
    {
        _externalMemory = externalMemory;
        _devicePointer = devicePointer;
        _sharedHandle = sharedHandle;
        _bufferSize = bufferSize;
    }

    public static CudaExternalMemoryInterop? TryCreate(
        SharpDX.Direct3D11.Buffer d3d11Buffer,
        int bufferSize,
        int cudaDeviceId = 0)
    {
        if (!IsSupported)
        {
            Log.Video.Debug("CUDA External Memory: CUDA not available");
            return null;
        }

        nint cudaContext = nint.Zero;
        nint externalMemory = nint.Zero;
        bool pushedOnOurContext = false;

        try
        {
            int result = CudaApi.CuDevicePrimaryCtxRetain(out cudaContext, cudaDeviceId);
            if (result != CudaApi.CUDA_SUCCESS)
            {
                Console.WriteLine($"[CUDA-DIAG] cuDevicePrimaryCtxRetain failed with error {result}");
                Log.Video.Debug($"CUDA External Memory: Failed to retain primary context, error {result}");
                return null;
            }

            // Unlike the async interop, the context is pushed unconditionally and popped again
            // before TryCreate returns.
            result = CudaApi.CuCtxPushCurrent(cudaContext);
            if (result != CudaApi.CUDA_SUCCESS)
            {
                Console.WriteLine($"[CUDA-DIAG] cuCtxPushCurrent failed with error {result}");
                Log.Video.Debug($"CUDA External Memory: Failed to push context, error {result}");
                CudaApi.CuDevicePrimaryCtxRelease(cudaDeviceId);
                return null;
            }
            pushedOnOurContext = true;

            using var dxgiResource = d3d11Buffer.QueryInterface<SharpDX.DXGI.Resource>();
            // The legacy shared handle from IDXGIResource is zero when the buffer was not created
            // shareable.
            var sharedHandle = dxgiResource.SharedHandle;

            if (sharedHandle == nint.Zero)
            {
                Console.WriteLine("[CUDA-DIAG] Failed to get shared handle (buffer may not have Shared flag)");
                Log.Video.Debug("CUDA External Memory: Failed to get shared handle");
                CudaApi.CuCtxPopCurrent(out _);
                CudaApi.CuDevicePrimaryCtxRelease(cudaDeviceId);
                return null;
            }

            Console.WriteLine($"[CUDA-DIAG] Shared handle: 0x{sharedHandle:X}, size: {bufferSize}");

            // The descriptor marks the handle as a D3D11 KMT resource and carries bufferSize as
            // the import size.
            var memDesc = CUDA_EXTERNAL_MEMORY_HANDLE_DESC.CreateForD3D11ResourceKmt(sharedHandle, (ulong)bufferSize);

            result = CudaApi.CuImportExternalMemory(out externalMemory, ref memDesc);
            if (result != CudaApi.CUDA_SUCCESS)
            {
                Console.WriteLine($"[CUDA-DIAG] cuImportExternalMemory failed with error {result}");
                Log.Video.Debug($"CUDA External Memory: Failed to import external memory, error {result}");
                CudaApi.CuCtxPopCurrent(out _);
                CudaApi.CuDevicePrimaryCtxRelease(cudaDeviceId);
                return null;
            }

            Console.WriteLine($"[CUDA-DIAG] cuImportExternalMemory succeeded, extMem: 0x{externalMemory:X}");

            // Offset 0 with length bufferSize maps the entire imported allocation as one linear
            // buffer.
            var bufferDesc = CUDA_EXTERNAL_MEMORY_BUFFER_DESC.Create((ulong)bufferSize, 0);

            result = CudaApi.CuExternalMemoryGetMappedBuffer(out var devicePointer, externalMemory, ref bufferDesc);
            if (result != CudaApi.CUDA_SUCCESS)
            {
                Console.WriteLine($"[CUDA-DIAG] cuExternalMemoryGetMappedBuffer failed with error {result}");
                Log.Video.Debug($"CUDA External Memory: Failed to get mapped buffer, error {result}");
                CudaApi.CuDestroyExternalMemory(externalMemory);
                CudaApi.CuCtxPopCurrent(out _);
                CudaApi.CuDevicePrimaryCtxRelease(cudaDeviceId);
                return null;
            }

            // The primary context is popped but its retain is kept for the device pointer's
            // lifetime; Dispose frees the mapped buffer and destroys the external memory.
            CudaApi.CuCtxPopCurrent(out _);
            // Cleared so the catch block does not pop the context a second time.
            pushedOnOurContext = false;

            Console.WriteLine($"[CUDA-DIAG] External memory SUCCESS! DevicePointer: 0x{devicePointer:X}");
            Log.Video.Debug($"CUDA External Memory: Successfully created interop, device pointer: 0x{devicePointer:X}, size: {bufferSize}");

            return new CudaExternalMemoryInterop(
                externalMemory,
                devicePointer,
                nint.Zero,
                bufferSize);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[CUDA-DIAG] Exception: {ex.GetType().Name}: {ex.Message}");
            Log.Video.Debug(ex, "CUDA External Memory: Failed to create interop");
            // Cleanup runs in reverse order of acquisition, skipping any stage not yet reached.
            if (externalMemory != nint.Zero)
                CudaApi.CuDestroyExternalMemory(externalMemory);
            if (pushedOnOurContext)
                CudaApi.CuCtxPopCurrent(out _);
            if (cudaContext != nint.Zero)
                CudaApi.CuDevicePrimaryCtxRelease(cudaDeviceId);
            return null;
        }
    }

    public void Dispose()
    {
        // Repeated calls return here, so the CUDA handles are never freed twice.
        if (_isDisposed) return;

        try
        {
            if (_externalMemory != nint.Zero)
            {
                // The mapped buffer is freed before the external memory it maps is destroyed.
                if (_devicePointer != nint.Zero)
                    CudaApi.CuMemFree(_devicePointer);
                CudaApi.CuDestroyExternalMemory(_externalMemory);
                _externalMemory = nint.Zero;
            }

            _sharedHandle = nint.Zero;
            // Cleared so DevicePointer and IsValid report the object as unusable after disposal.
            _devicePointer = nint.Zero;
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
