/*
 * Wraps a D3D11 shared fence imported into CUDA as an external semaphore bound to one CUDA stream.
 * WaitAsync queues a GPU-side wait for a fence value on that stream, and SignalAsync queues a
 * signal of a value from CUDA; neither blocks the CPU. Import, wait and signal failures are logged
 * and reported as null or false instead of thrown. Only using a disposed instance throws.
 */
using MotionCatalyst.Logging;

namespace MelraLin.Video.ML.Interop;

/// <summary>
/// CUDA External Semaphore for async D3D11 ↔ CUDA synchronization.
/// Wraps cuImportExternalSemaphore, cuWaitExternalSemaphoresAsync, and related APIs.
/// </summary>
public sealed class CudaExternalSemaphore : IDisposable
{
    private nint _cudaSemaphore;
    /// <summary>
    /// Set at creation and used for every wait and signal; it is never destroyed here, so the
    /// stream must outlive this object.
    /// </summary>
    private readonly nint _cudaStream;
    private bool _isDisposed;

    public bool IsValid => _cudaSemaphore != nint.Zero;

    private CudaExternalSemaphore(nint cudaSemaphore, nint cudaStream)
    {
        _cudaSemaphore = cudaSemaphore;
        _cudaStream = cudaStream;
    }

    /// <summary>
    /// Create a CUDA external semaphore from a D3D11 shared fence handle.
    /// </summary>
    public static CudaExternalSemaphore? TryCreate(nint fenceSharedHandle, nint cudaStream)
    {
        // A zero handle cannot be imported, so creation stops before calling CUDA.
        if (fenceSharedHandle == nint.Zero)
        {
            Console.WriteLine("[CUDA-SEM] Invalid fence shared handle");
            return null;
        }

        try
        {
            // The descriptor marks the handle as a D3D11 fence, the kind produced by D3D11Fence.
            var semDesc = CUDA_EXTERNAL_SEMAPHORE_HANDLE_DESC.CreateForD3D11Fence(fenceSharedHandle);

            int result = CudaApi.CuImportExternalSemaphore(out var cudaSemaphore, ref semDesc);
            if (result != CudaApi.CUDA_SUCCESS)
            {
                Console.WriteLine($"[CUDA-SEM] cuImportExternalSemaphore failed with error {result}");
                Log.Video.Debug($"CUDA External Semaphore: Failed to import semaphore, error {result}");
                return null;
            }

            Console.WriteLine($"[CUDA-SEM] Successfully imported external semaphore 0x{cudaSemaphore:X}");
            return new CudaExternalSemaphore(cudaSemaphore, cudaStream);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[CUDA-SEM] Exception: {ex.Message}");
            Log.Video.Debug(ex, "CUDA External Semaphore: Failed to create");
            return null;
        }
    }

    /// <summary>
    /// Wait asynchronously for D3D11 fence value to be signaled by D3D11.
    /// </summary>
    /// <param name="value">Fence value D3D11 will signal</param>
    /// <returns>True if wait succeeded</returns>
    public bool WaitAsync(ulong value)
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);

        if (_cudaSemaphore == nint.Zero)
            return false;

        try
        {
            // Fence-type wait parameters make later work on _cudaStream wait until the fence
            // reaches value.
            var waitParams = CUDA_EXTERNAL_SEMAPHORE_WAIT_PARAMS.CreateForFence(value);
            var semaphores = new[] { _cudaSemaphore };
            var paramsArray = new[] { waitParams };

            // The count of 1 matches the single-element semaphore and parameter arrays.
            int result = CudaApi.CuWaitExternalSemaphoresAsync(semaphores, paramsArray, 1, _cudaStream);
            if (result != CudaApi.CUDA_SUCCESS)
            {
                Log.Video.Debug($"CUDA External Semaphore: Wait failed with error {result}");
                return false;
            }

            return true;
        }
        catch (Exception ex)
        {
            Log.Video.Debug(ex, "CUDA External Semaphore: Wait failed");
            return false;
        }
    }

    /// <summary>
    /// Signal CUDA external semaphore from CUDA side.
    /// </summary>
    /// <param name="value">Fence value to signal</param>
    /// <returns>True if signal succeeded</returns>
    public bool SignalAsync(ulong value)
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);

        if (_cudaSemaphore == nint.Zero)
            return false;

        try
        {
            // Signal parameters set the shared fence to value once earlier work on _cudaStream has
            // finished.
            var signalParams = CUDA_EXTERNAL_SEMAPHORE_SIGNAL_PARAMS.CreateForFence(value);
            var semaphores = new[] { _cudaSemaphore };
            var paramsArray = new[] { signalParams };

            int result = CudaApi.CuSignalExternalSemaphoresAsync(semaphores, paramsArray, 1, _cudaStream);
            if (result != CudaApi.CUDA_SUCCESS)
            {
                Log.Video.Debug($"CUDA External Semaphore: Signal failed with error {result}");
                return false;
            }

            return true;
        }
        catch (Exception ex)
        {
            Log.Video.Debug(ex, "CUDA External Semaphore: Signal failed");
            return false;
        }
    }

    public void Dispose()
    {
        if (_isDisposed) return;

        try
        {
            if (_cudaSemaphore != nint.Zero)
            {
                CudaApi.CuDestroyExternalSemaphore(_cudaSemaphore);
                // Zeroed so IsValid reports false after disposal.
                _cudaSemaphore = nint.Zero;
            }
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
