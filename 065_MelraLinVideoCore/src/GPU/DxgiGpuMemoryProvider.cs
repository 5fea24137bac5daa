using System.Management;

using MotionCatalyst.Logging;

using SharpDX;
using SharpDX.DXGI;

namespace MelraLin.Video.Core.GPU;

/// <summary>
/// GPU memory provider using DXGI to identify adapters and estimate VRAM usage.
/// This is the universal fallback for any Windows GPU.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public sealed class DxgiGpuMemoryProvider : IGpuMemoryProvider {
    private bool _isInitialized;
    private bool _disposed;
    private Adapter1? _adapter;
    private string? _deviceDescription;

    /// <inheritdoc />
    public string VendorName { get; private set; } = "Generic";

    /// <inheritdoc />
    public bool IsAvailable { get; private set; }

    /// <inheritdoc />
    public bool Initialize(int deviceIndex) {
        // A second call returns the first result whatever deviceIndex is passed, so a provider
        // instance stays bound to one adapter.
        if (_isInitialized) return IsAvailable;

        try {
            using var factory = new Factory1();
            var adapters = factory.Adapters1;

            // An index outside the range leaves the provider uninitialized, so a later call can
            // still succeed.
            if (deviceIndex < 0 || deviceIndex >= adapters.Length) {
                return false;
            }

            // The adapter that is kept is not disposed below; it stays owned by this provider
            // until Dispose.
            _adapter = adapters[deviceIndex];
            _deviceDescription = _adapter.Description1.Description;

            // Determine vendor based on device description
            DetermineVendor(_deviceDescription);

            _isInitialized = true;
            IsAvailable = true;

            // Dispose other adapters
            for (int i = 0; i < adapters.Length; i++) {
                if (i != deviceIndex) {
                    adapters[i]?.Dispose();
                }
            }

            return true;
        } catch (Exception ex) {
            Log.Model.Debug(ex, "DXGI provider initialization failed");
            DisposeAdapter();
            return false;
        }
    }

    private void DetermineVendor(string description) {
        if (description.Contains("NVIDIA", StringComparison.OrdinalIgnoreCase)) {
            VendorName = "NVIDIA (DXGI)";
        } else if (description.Contains("AMD", StringComparison.OrdinalIgnoreCase) ||
                   description.Contains("ATI", StringComparison.OrdinalIgnoreCase) ||
                   description.Contains("Radeon", StringComparison.OrdinalIgnoreCase)) {
            VendorName = "AMD (DXGI)";
        } else if (description.Contains("Intel", StringComparison.OrdinalIgnoreCase)) {
            VendorName = "Intel (DXGI)";
        } else {
            VendorName = "Unknown (DXGI)";
        }
    }

    /// <inheritdoc />
    public GpuMemoryInfo? GetMemoryInfo() {
        if (!IsAvailable || _adapter == null) return null;

        try {
            // Get dedicated video memory (VRAM)
            var description = _adapter.Description1;
            ulong dedicatedMemory = (ulong)(long)description.DedicatedVideoMemory;

            // If dedicated memory is 0, use shared system memory
            if (dedicatedMemory == 0) {
                dedicatedMemory = (ulong)(long)description.SharedSystemMemory;
            }

            // Query current memory usage via DXGI 1.4+ (Adapter3)
            // This returns the actual current budget-tracked usage
            ulong usedMemory;
            using var adapter3 = _adapter.QueryInterfaceOrNull<Adapter3>();
            if (adapter3 != null) {
                try {
                    // Query local memory info - this is VRAM
                    var memInfo = adapter3.QueryVideoMemoryInfo(0, MemorySegmentGroup.Local);

                    // CurrentUsage is the actual current usage by processes
                    usedMemory = (ulong)memInfo.CurrentUsage;

                    // If local memory returns 0 (common with shared memory), check non-local
                    if (usedMemory == 0) {
                        var coherentInfo = adapter3.QueryVideoMemoryInfo(0, MemorySegmentGroup.NonLocal);
                        usedMemory = (ulong)coherentInfo.CurrentUsage;
                    }
                } catch (Exception ex) {
                    // QueryVideoMemoryInfo failed (GPU doesn't support it or driver issue)
                    // Fall back to estimation
                    Log.Model.Debug(ex, "QueryVideoMemoryInfo not available, trying fallback");
                    usedMemory = GetMemoryUsageFromWmi();
                }
            } else {
                // Adapter3 not available (older Windows version)
                // Fall back to WMI estimation
                usedMemory = GetMemoryUsageFromWmi();
            }

            return new GpuMemoryInfo {
                TotalMemory = dedicatedMemory,
                UsedMemory = usedMemory,
                FreeMemory = dedicatedMemory > usedMemory ? dedicatedMemory - usedMemory : dedicatedMemory
            };
        } catch (Exception ex) {
            Log.Model.Debug(ex, "DXGI memory info query failed");
            return null;
        }
    }

    private ulong GetMemoryUsageFromWmi() {
        // Fallback: estimate from the current display mode and typical GPU buffer allocation
        // This is a rough estimation since we can't directly query per-GPU usage
        try {
            using var searcher = new ManagementObjectSearcher(
                "SELECT CurrentBitsPerPixel, CurrentHorizontalResolution, CurrentVerticalResolution, CurrentRefreshRate " +
                "FROM Win32_VideoController WHERE Description LIKE '%" + _deviceDescription!.Replace("\\", "\\\\").Replace("'", "\\'") + "%'");

            using var collection = searcher.Get();
            foreach (var obj in collection) {
                uint bitsPerPixel = Convert.ToUInt32(obj["CurrentBitsPerPixel"] ?? 32);
                uint hRes = Convert.ToUInt32(obj["CurrentHorizontalResolution"] ?? 1920);
                uint vRes = Convert.ToUInt32(obj["CurrentVerticalResolution"] ?? 1080);

                // Estimate based on typical GPU buffer allocation (framebuffer + textures)
                // This is a conservative estimate: ~3x framebuffer size (color, depth, stencil)
                ulong frameBufferSize = hRes * vRes * (bitsPerPixel / 8) * 3;

                // Add overhead for textures and buffers (roughly 2x framebuffer again)
                ulong estimatedUsage = frameBufferSize * 2;

                // The result is three times frameBufferSize; the default mode above gives
                // 74,649,600 bytes, about 71 MiB. Only the first matching controller is used.
                return frameBufferSize + estimatedUsage;
            }
        } catch (Exception ex) {
            Log.Model.Debug(ex, "WMI fallback failed");
        }

        // Zero means usage is unknown, so free memory then equals the total.
        return 0;
    }

    private void DisposeAdapter() {
        try {
            _adapter?.Dispose();
        } catch {
            // Ignore disposal errors
        } finally {
            _adapter = null;
        }
    }

    public void Dispose() {
        if (_disposed) return;

        DisposeAdapter();
        _isInitialized = false;
        IsAvailable = false;
        _disposed = true;
    }
}
