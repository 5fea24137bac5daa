using System.Runtime.InteropServices;

namespace MelraLin.Video.ML.Interop;

/// <summary>
/// P/Invoke declarations for CUDA Driver API functions needed for external memory interop
/// </summary>
public static class CudaApi
{
    private const string CudaDll = "nvcuda.dll";

    // CUDA Result Codes (subset relevant to external memory operations)
    public const int CUDA_SUCCESS = 0;
    public const int CUDA_ERROR_INVALID_VALUE = 1;
    public const int CUDA_ERROR_OUT_OF_MEMORY = 2;
    public const int CUDA_ERROR_NOT_INITIALIZED = 3;
    public const int CUDA_ERROR_DEINITIALIZED = 4;

    // CUDA graphics resource registration flags
    public const uint CU_GRAPHICS_REGISTER_FLAGS_NONE = 0x00;
    public const uint CU_GRAPHICS_REGISTER_FLAGS_READ_ONLY = 0x01;
    public const uint CU_GRAPHICS_REGISTER_FLAGS_WRITE_DISCARD = 0x02;
    public const uint CU_GRAPHICS_REGISTER_FLAGS_SURFACE_LDST = 0x04;
    public const uint CU_GRAPHICS_REGISTER_FLAGS_TEXTURE_GATHER = 0x08;

    public const int cudaMemcpyDeviceToDevice = 3;

    public const uint CU_STREAM_DEFAULT = 0x0;
    public const uint CU_STREAM_NON_BLOCKING = 0x1;

    // CUDA external memory/semaphore constants
    public const int CU_EXTERNAL_MEMORY_HANDLE_TYPE_D3D11_RESOURCE = 4;
    public const int CU_EXTERNAL_MEMORY_HANDLE_TYPE_D3D11_RESOURCE_KMT = 5;
    public const int CU_EXTERNAL_MEMORY_HANDLE_TYPE_D3D12_RESOURCE = 6;
    public const int CU_EXTERNAL_MEMORY_HANDLE_TYPE_OPAQUE_WIN32 = 2;
    public const ulong CUDA_EXTERNAL_MEMORY_DEDICATED = 0x1UL;

    public const int CU_EXTERNAL_SEMAPHORE_HANDLE_TYPE_OPAQUE_FD = 1;
    public const int CU_EXTERNAL_SEMAPHORE_HANDLE_TYPE_OPAQUE_WIN32 = 2;
    public const int CU_EXTERNAL_SEMAPHORE_HANDLE_TYPE_OPAQUE_WIN32_KMT = 3;
    public const int CU_EXTERNAL_SEMAPHORE_HANDLE_TYPE_D3D12_FENCE = 4;
    public const int CU_EXTERNAL_SEMAPHORE_HANDLE_TYPE_D3D11_FENCE = 5;
    public const int CU_EXTERNAL_SEMAPHORE_HANDLE_TYPE_TIMELINE_SEMAPHORE_FD = 9;
    public const int CU_EXTERNAL_SEMAPHORE_HANDLE_TYPE_TIMELINE_SEMAPHORE_WIN32 = 10;

    /// <summary>
    /// Initialize CUDA driver API (must be called once per process)
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuInit")]
    public static extern int CuInit(uint flags);

    /// <summary>
    /// Gets the CUDA device ID (ordinal) of the current context
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuCtxGetDevice")]
    public static extern int CuCtxGetDevice(out int device);

    /// <summary>
    /// Get count of CUDA devices available
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuDeviceGetCount")]
    public static extern int CuDeviceGetCount(out int count);

    /// <summary>
    /// Get the CUDA context bound to the calling thread
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuCtxGetCurrent")]
    public static extern int CuCtxGetCurrent(out IntPtr context);

    /// <summary>
    /// Get device by ordinal
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuDeviceGet")]
    public static extern int CuDeviceGet(out int device, int ordinal);

    /// <summary>
    /// Create CUDA context on a device
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuCtxCreate_v2")]
    public static extern int CuCtxCreate(out IntPtr context, uint flags, int device);

    /// <summary>
    /// Destroy CUDA context
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuCtxDestroy_v2")]
    public static extern int CuCtxDestroy(IntPtr context);

    /// <summary>
    /// Retain (take reference to) a device's primary CUDA context.
    /// Must be balanced by a matching release.
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuDevicePrimaryCtxRetain")]
    public static extern int CuDevicePrimaryCtxRetain(out IntPtr context, int device);

    /// <summary>
    /// Release a previously retained primary CUDA context
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuDevicePrimaryCtxRelease_v2")]
    public static extern int CuDevicePrimaryCtxRelease(int device);

    /// <summary>
    /// Push a CUDA context to become the current context of this thread
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuCtxPushCurrent_v2")]
    public static extern int CuCtxPushCurrent(IntPtr context);

    /// <summary>
    /// Pop the current CUDA context from this thread
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuCtxPopCurrent_v2")]
    public static extern int CuCtxPopCurrent(out IntPtr context);

    /// <summary>
    /// Allocate device memory of specified size
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuMemAlloc_v2")]
    public static extern int CuMemAlloc(out IntPtr dptr, nuint bytesize);

    /// <summary>
    /// Free device memory
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuMemFree_v2")]
    public static extern int CuMemFree(IntPtr dptr);

    /// <summary>
    /// Copy from host (CPU) memory to device memory
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuMemcpyHtoD_v2")]
    public static extern int CuMemcpyHtoD(IntPtr dstDevice, IntPtr srcHost, nuint byteCount);

    /// <summary>
    /// Copy from device memory to host (CPU) memory
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuMemcpyDtoH_v2")]
    public static extern int CuMemcpyDtoH(IntPtr dstHost, IntPtr srcDevice, nuint byteCount);

    /// <summary>
    /// Async copy from device to device memory
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuMemcpyDtoDAsync_v2")]
    public static extern int CuMemcpyDtoDAsync(IntPtr dstDevice, IntPtr srcDevice, nuint byteCount, IntPtr stream);

    /// <summary>
    /// Register a Direct3D 11 resource with CUDA for interop
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuGraphicsD3D11RegisterResource")]
    public static extern int CuGraphicsD3D11RegisterResource(out IntPtr pCudaResource, IntPtr pD3DResource, uint flags);

    /// <summary>
    /// Unregister a CUDA-D3D11 resource
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuGraphicsUnregisterResource")]
    public static extern int CuGraphicsUnregisterResource(IntPtr resource);

    /// <summary>
    /// Map resources for CUDA access (locks them from D3D11)
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuGraphicsMapResources")]
    public static extern int CuGraphicsMapResources(uint count, IntPtr[] resources, IntPtr stream);

    /// <summary>
    /// Unmap resources (returns them to D3D11)
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuGraphicsUnmapResources")]
    public static extern int CuGraphicsUnmapResources(uint count, IntPtr[] resources, IntPtr stream);

    /// <summary>
    /// Get mapped pointer and size for a registered graphics resource
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuGraphicsResourceGetMappedPointer_v2")]
    public static extern int CuGraphicsResourceGetMappedPointer(out IntPtr pDevPtr, out nuint pSize, IntPtr resource);

    /// <summary>
    /// Create a CUDA stream
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuStreamCreate")]
    public static extern int CuStreamCreate(out IntPtr stream, uint flags);

    /// <summary>
    /// Destroy a CUDA stream
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuStreamDestroy_v2")]
    public static extern int CuStreamDestroy(IntPtr stream);

    /// <summary>
    /// Synchronize a CUDA stream (wait for completion)
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuStreamSynchronize")]
    public static extern int CuStreamSynchronize(IntPtr stream);

    /// <summary>
    /// Synchronize CUDA context (wait for all operations)
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuCtxSynchronize")]
    public static extern int CuCtxSynchronize();

    /// <summary>
    /// Import external memory from a Windows NT handle
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuImportExternalMemory")]
    public static extern int CuImportExternalMemory(out IntPtr extMem, ref CUDA_EXTERNAL_MEMORY_HANDLE_DESC memHandleDesc);

    /// <summary>
    /// Get a mapped buffer pointer from imported external memory
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuExternalMemoryGetMappedBuffer")]
    public static extern int CuExternalMemoryGetMappedBuffer(out IntPtr devPtr, IntPtr extMem, ref CUDA_EXTERNAL_MEMORY_BUFFER_DESC bufferDesc);

    /// <summary>
    /// Destroy imported external memory
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuDestroyExternalMemory")]
    public static extern int CuDestroyExternalMemory(IntPtr extMem);

    /// <summary>
    /// Import an external semaphore from a Windows NT handle
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuImportExternalSemaphore")]
    public static extern int CuImportExternalSemaphore(out IntPtr extSem, ref CUDA_EXTERNAL_SEMAPHORE_HANDLE_DESC semHandleDesc);

    /// <summary>
    /// Destroy an imported external semaphore
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuDestroyExternalSemaphore")]
    public static extern int CuDestroyExternalSemaphore(IntPtr extSem);

    /// <summary>
    /// Wait on external semaphore(s) - CUDA stream waits for D3D11 signal
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuWaitExternalSemaphoresAsync")]
    public static extern int CuWaitExternalSemaphoresAsync(
        IntPtr[] extSemArray,
        CUDA_EXTERNAL_SEMAPHORE_WAIT_PARAMS[] paramsArray,
        uint numExtSems,
        IntPtr stream);

    /// <summary>
    /// Signal external semaphore(s) - CUDA stream signals D3D11
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuSignalExternalSemaphoresAsync")]
    public static extern int CuSignalExternalSemaphoresAsync(
        IntPtr[] extSemArray,
        CUDA_EXTERNAL_SEMAPHORE_SIGNAL_PARAMS[] paramsArray,
        uint numExtSems,
        IntPtr stream);

    /// <summary>
    /// Get CUDA error string from error code
    /// </summary>
    [DllImport(CudaDll, EntryPoint = "cuGetErrorString")]
    public static extern int CuGetErrorString(int error, out IntPtr pStr);

    /// <summary>
    /// Check if a CUDA operation succeeded
    /// </summary>
    public static void CheckCudaError(int result, string operation)
    {
        if (result != CUDA_SUCCESS)
        {
            var errorMsg = $"CUDA error {result} during {operation}";
            try
            {
                // The lookup is best effort; if it fails or returns no string, the message keeps
                // just the numeric code.
                if (CuGetErrorString(result, out var strPtr) == CUDA_SUCCESS && strPtr != IntPtr.Zero)
                {
                    var description = Marshal.PtrToStringAnsi(strPtr);
                    errorMsg = $"CUDA error {result} ({description}) during {operation}";
                }
            }
            catch { }
            throw new InvalidOperationException(errorMsg);
        }
    }

    /// <summary>
    /// Check if CUDA is available on this system
    /// </summary>
    public static bool IsCudaAvailable()
    {
        try
        {
            // A missing nvcuda.dll throws DllNotFoundException here, which the catch turns into
            // false.
            return CuInit(0) == CUDA_SUCCESS;
        }
        catch
        {
            return false;
        }
    }
}

/// <summary>
/// CUDA external memory handle description - explicitly sized to avoid ClangSharp padding issues
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 104)]
public struct CUDA_EXTERNAL_MEMORY_HANDLE_DESC
{
    /// <summary>
    /// Offsets follow the native 64-bit layout: the int type is padded to 8 so the handle union
    /// starts at offset 8.
    /// </summary>
    [FieldOffset(0)] public int type;
    /// <summary>
    /// The handle and name share the native handle union; callers set one and leave the other zero.
    /// </summary>
    [FieldOffset(8)] public IntPtr win32Handle;
    [FieldOffset(16)] public IntPtr win32Name;
    [FieldOffset(24)] public ulong size;
    [FieldOffset(32)] public uint flags;
    /// <summary>
    /// Size 104 covers the trailing reserved words of the native struct so the driver reads no
    /// memory past this value.
    /// </summary>
    [FieldOffset(36)] uint reserved0;

    /// <summary>
    /// Uses the opaque Win32 handle type (2), not the D3D11 resource type constant defined in
    /// CudaApi.
    /// </summary>
    public static CUDA_EXTERNAL_MEMORY_HANDLE_DESC CreateForD3D11Resource(IntPtr ntHandle, ulong size)
    {
        return new CUDA_EXTERNAL_MEMORY_HANDLE_DESC
        {
            type = 2, // CU_EXTERNAL_MEMORY_HANDLE_TYPE_OPAQUE_WIN32 - used for D3D11 NT handles
            win32Handle = ntHandle,
            win32Name = IntPtr.Zero,
            size = size,
            flags = 0
        };
    }

    /// <summary>
    /// The KMT handle travels in the same win32Handle slot as an NT handle.
    /// </summary>
    public static CUDA_EXTERNAL_MEMORY_HANDLE_DESC CreateForD3D11ResourceKmt(IntPtr kmtHandle, ulong size)
    {
        return new CUDA_EXTERNAL_MEMORY_HANDLE_DESC
        {
            type = CudaApi.CU_EXTERNAL_MEMORY_HANDLE_TYPE_D3D11_RESOURCE_KMT,
            win32Handle = kmtHandle, // KMT handle - pass via win32Handle field
            win32Name = IntPtr.Zero,
            size = size,
            flags = 0
        };
    }
}

/// <summary>
/// CUDA external memory buffer description - explicitly sized to avoid ClangSharp padding issues
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 88)]
public struct CUDA_EXTERNAL_MEMORY_BUFFER_DESC
{
    /// <summary>
    /// Size 88 covers the native reserved array after flags.
    /// </summary>
    [FieldOffset(0)] public ulong offset;
    [FieldOffset(8)] public ulong size;
    [FieldOffset(16)] public uint flags;
    [FieldOffset(20)] uint reserved0;

    public static CUDA_EXTERNAL_MEMORY_BUFFER_DESC Create(ulong size, ulong offset = 0)
    {
        return new CUDA_EXTERNAL_MEMORY_BUFFER_DESC
        {
            offset = offset,
            size = size,
            flags = 0
        };
    }
}

/// <summary>
/// CUDA external semaphore handle description - explicitly sized to avoid ClangSharp padding issues
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 96)]
public struct CUDA_EXTERNAL_SEMAPHORE_HANDLE_DESC
{
    /// <summary>
    /// Size 96 covers the native reserved array after flags; the handle fields start at offset 8 as
    /// in the memory descriptor.
    /// </summary>
    [FieldOffset(0)] public int type;
    [FieldOffset(8)] public IntPtr win32Handle;
    [FieldOffset(16)] public IntPtr win32Name;
    [FieldOffset(24)] public uint flags;

    public static CUDA_EXTERNAL_SEMAPHORE_HANDLE_DESC CreateForD3D11Fence(IntPtr fenceHandle)
    {
        return new CUDA_EXTERNAL_SEMAPHORE_HANDLE_DESC
        {
            type = 5, // CU_EXTERNAL_SEMAPHORE_HANDLE_TYPE_D3D11_FENCE (for ID3D11Fence)
            win32Handle = fenceHandle,
            win32Name = IntPtr.Zero,
            flags = 0
        };
    }

    public static CUDA_EXTERNAL_SEMAPHORE_HANDLE_DESC CreateForD3D12Fence(IntPtr fenceHandle)
    {
        return new CUDA_EXTERNAL_SEMAPHORE_HANDLE_DESC
        {
            type = 4, // CU_EXTERNAL_SEMAPHORE_HANDLE_TYPE_D3D12_FENCE (for ID3D12Fence)
            win32Handle = fenceHandle,
            win32Name = IntPtr.Zero,
            flags = 0
        };
    }
}

/// <summary>
/// CUDA external semaphore wait parameters - explicitly sized to avoid ClangSharp padding issues
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 144)]
public struct CUDA_EXTERNAL_SEMAPHORE_WAIT_PARAMS
{
    /// <summary>
    /// fenceValue is the first member of the native params union; flags sits after the 72-byte
    /// union at offset 72.
    /// </summary>
    [FieldOffset(0)] public ulong fenceValue;
    [FieldOffset(72)] public uint flags;

    public static CUDA_EXTERNAL_SEMAPHORE_WAIT_PARAMS CreateForFence(ulong value)
    {
        return new CUDA_EXTERNAL_SEMAPHORE_WAIT_PARAMS
        {
            fenceValue = value,
            flags = 0
        };
    }
}

/// <summary>
/// CUDA external semaphore signal parameters - explicitly sized to avoid ClangSharp padding issues
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 144)]
public struct CUDA_EXTERNAL_SEMAPHORE_SIGNAL_PARAMS
{
    /// <summary>
    /// Same layout as the wait params: fence value at 0, flags after the 72-byte union.
    /// </summary>
    [FieldOffset(0)] public ulong fenceValue;
    [FieldOffset(72)] public uint flags;

    public static CUDA_EXTERNAL_SEMAPHORE_SIGNAL_PARAMS CreateForFence(ulong value)
    {
        return new CUDA_EXTERNAL_SEMAPHORE_SIGNAL_PARAMS
        {
            fenceValue = value,
            flags = 0
        };
    }
}
