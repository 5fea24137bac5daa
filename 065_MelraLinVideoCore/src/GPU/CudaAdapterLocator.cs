using System.Runtime.InteropServices;

using MotionCatalyst.Logging;

namespace MelraLin.Video.Core.GPU;

/// <summary>
/// Maps a DXGI adapter LUID to a CUDA device ordinal through the CUDA driver API, so
/// recording through NVENC can be placed on the same GPU as a given DXGI adapter.
/// </summary>
public static class CudaAdapterLocator {
    private const string CudaDll = "nvcuda.dll";
    private const int CudaSuccess = 0;

    /// <summary>A CUDA device LUID is 8 bytes, matching DXGI's 64-bit AdapterLuid.</summary>
    private const int LuidByteCount = 8;

    [DllImport(CudaDll)]
    private static extern int cuInit(uint flags);

    [DllImport(CudaDll)]
    private static extern int cuDeviceGetCount(out int count);

    [DllImport(CudaDll)]
    private static extern int cuDeviceGet(out int device, int ordinal);

    [DllImport(CudaDll)]
    private static extern int cuDeviceGetLuid([Out] byte[] luid, out uint deviceNodeMask, int device);

    /// <summary>
    /// Returns the CUDA ordinal of the device whose LUID matches <paramref name="adapterLuid"/>,
    /// or null when CUDA is unavailable or no device matches. Null tells the caller to keep
    /// its own default: a missing driver or an unmapped adapter is not an error.
    /// </summary>
    public static int? FindOrdinalForAdapterLuid(long adapterLuid) {
        // Only missing-library and missing-export failures are caught here; any other exception
        // reaches the caller.
        try {
            return FindOrdinalCore(adapterLuid);
        } catch (DllNotFoundException) {
            Log.Video.Debug($"{CudaDll} is not installed, so no CUDA device can be matched to a DXGI adapter");
            return null;
        } catch (EntryPointNotFoundException probe) {
            Log.Video.Warn(probe, $"{CudaDll} does not export the functions needed to match a CUDA device to a DXGI adapter");
            return null;
        }
    }

    /// <summary>
    /// True when the CUDA driver is present and reports at least one device. Answered
    /// through the same CUDA driver API as the LUID matching, so presence detection
    /// cannot disagree with device selection.
    /// </summary>
    public static bool HasAnyDevice() {
        try {
            // Flags must be zero for cuInit.
            int initResult = cuInit(0);
            if (initResult != CudaSuccess) {
                Log.Video.Debug($"cuInit returned {initResult}, so CUDA reports no device");
                return false;
            }

            int countResult = cuDeviceGetCount(out int deviceCount);
            // A successful call that reports zero devices is treated the same as a failed call.
            if (countResult != CudaSuccess || deviceCount <= 0) {
                Log.Video.Debug($"cuDeviceGetCount returned {countResult} with {deviceCount} device(s)");
                return false;
            }
            return true;
        } catch (DllNotFoundException) {
            Log.Video.Debug($"{CudaDll} is not installed, so CUDA reports no device");
            return false;
        } catch (EntryPointNotFoundException probe) {
            Log.Video.Warn(probe, $"{CudaDll} does not export the functions needed to count CUDA devices");
            return false;
        }
    }

    private static int? FindOrdinalCore(long adapterLuid) {
        // Calling cuInit again is harmless, so every lookup makes the call rather than tracking
        // whether it already ran.
        int initResult = cuInit(0);
        if (initResult != CudaSuccess) {
            Log.Video.Debug($"cuInit returned {initResult}, so no CUDA device can be matched to a DXGI adapter");
            return null;
        }

        int countResult = cuDeviceGetCount(out int deviceCount);
        if (countResult != CudaSuccess || deviceCount <= 0) {
            Log.Video.Debug($"cuDeviceGetCount returned {countResult} with {deviceCount} device(s), no CUDA device to match");
            return null;
        }

        // BitConverter yields the LUID in host byte order, little-endian on Windows, so the low
        // part's bytes come first, the same layout CUDA writes for the device LUID.
        byte[] adapterLuidBytes = BitConverter.GetBytes(adapterLuid);
        for (int ordinal = 0; ordinal < deviceCount; ordinal++) {
            int getResult = cuDeviceGet(out int device, ordinal);
            // A device that cannot be opened is skipped, not treated as fatal, so a later ordinal
            // can still match.
            if (getResult != CudaSuccess) {
                continue;
            }

            // A fresh buffer for each device keeps a partial write from an earlier failed call out
            // of the next comparison.
            byte[] deviceLuid = new byte[LuidByteCount];
            int luidResult = cuDeviceGetLuid(deviceLuid, out _, device);

            // The device LUID is compared byte for byte with DXGI's 64-bit AdapterLuid in host byte order.
            if (luidResult == CudaSuccess && deviceLuid.AsSpan().SequenceEqual(adapterLuidBytes)) {
                return ordinal;
            }
        }

        // Reaching here means CUDA works but the adapter is not one of its devices, such as a
        // non-NVIDIA card, which is why this logs at warning level and not debug.
        Log.Video.Warn($"No CUDA device matches DXGI adapter LUID 0x{adapterLuid:X16} among {deviceCount} CUDA device(s)");
        return null;
    }
}
