using SharpDX.DXGI;

using MotionCatalyst.Logging;

namespace MelraLin.Video.Core.GPU;

/// <summary>
/// Factory for creating appropriate GPU memory providers based on GPU vendor.
/// </summary>
public static class GpuProviderFactory {
    public record struct GpuDevice(String Description, Int32 DeviceId);

    public static List<GpuDevice> GetGpuDevices() {
        using var factory = new Factory1();

        // The empty array lets the finally block run safely when reading Adapters throws.
        Adapter[] adapters = [];

        try {
            adapters = factory.Adapters;
            return adapters
                .Select((adapter, index) => new GpuDevice(adapter.Description.Description, index))
                .OrderBy(device => GpuVendorDetection.GetPriority(device.Description))
                .ToList();
        } finally {
            foreach (var adapter in adapters) {
                adapter.Dispose();
            }
        }
    }

    /// <summary>
    /// Picks the highest priority GPU device that is not blacklisted.
    /// Returns -1 when no suitable device is found or enumeration fails.
    /// </summary>
    public static Int32 GetBestGpuDevice() {
        try {
            var bestDevice = GetGpuDevices()
                .Where(device => !IsBlacklistedGpu(device.Description))
                .OrderBy(device => GpuVendorDetection.GetPriority(device.Description))
                .FirstOrDefault();

            // A default GpuDevice, with null Description and id 0, marks an empty list; a real
            // adapter 0 always has a description.
            if (bestDevice.DeviceId == 0 && bestDevice.Description == null) {
                Log.Model.Debug("No suitable GPU device found after blacklist filtering");
                return -1;
            }

            return bestDevice.DeviceId;
        } catch (Exception ex) {
            Log.Model.Warn(ex, "GPU device selection failed, monitoring disabled");
            return -1;
        }
    }

    /// <summary>
    /// Determines if a GPU is blacklisted from monitoring.
    /// Microsoft Basic Render Driver is blacklisted.
    /// </summary>
    /// <param name="description">GPU description from DXGI adapter</param>
    /// <returns>True if GPU is blacklisted</returns>
    private static Boolean IsBlacklistedGpu(String description) {
        return GpuVendorDetection.GetVendor(description) == GpuVendorDetection.GpuVendor.MicrosoftBasicRender;
    }

    /// <summary>
    /// Creates the best GPU memory provider for the specified device index.
    /// Uses vendor-specific native APIs when possible, falls back to DXGI.
    /// </summary>
    /// <param name="deviceIndex">GPU device index</param>
    /// <returns>GPU memory provider, or null if initialization fails</returns>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public static IGpuMemoryProvider? CreateMemoryProvider(Int32 deviceIndex) {
        if (deviceIndex < 0) {
            Log.Model.Debug($"Invalid device index {deviceIndex} for GPU memory provider");
            return null;
        }

        try {
            // Get GPU description to determine vendor
            var description = GetGpuDescription(deviceIndex);
            if (string.IsNullOrEmpty(description)) return null;

            var vendor = GpuVendorDetection.GetVendor(description);
            var providers = new List<IGpuMemoryProvider>();

            // Try vendor-specific provider first
            switch (vendor) {
                // Vendor-specific providers are tried first because they can give exact readings,
                // and DXGI is always appended last as the fallback.
                case GpuVendorDetection.GpuVendor.Nvidia:
                    providers.Add(new NvidiaGpuMemoryProvider());
                    break;
                case GpuVendorDetection.GpuVendor.Amd:
                    providers.Add(new AmdGpuMemoryProvider());
                    break;
                case GpuVendorDetection.GpuVendor.IntelArc:
                case GpuVendorDetection.GpuVendor.IntelIntegrated:
                    providers.Add(new IntelGpuMemoryProvider());
                    break;
                default:
                    break;
            }

            // Always add DXGI as fallback
            providers.Add(new DxgiGpuMemoryProvider());

            // Try each provider in order
            foreach (var provider in providers) {
                try {
                    if (provider.Initialize(deviceIndex)) {
                        Log.Model.Info($"GPU memory monitoring active: {provider.VendorName}");

                        // Dispose unused providers
                        foreach (var unused in providers) {
                            // The winning provider belongs to the caller; every other provider is
                            // disposed here.
                            if (!ReferenceEquals(unused, provider)) {
                                try { unused.Dispose(); } catch { }
                            }
                        }

                        return provider;
                    }

                    // Provider initialization failed, dispose it
                    try { provider.Dispose(); } catch { }
                } catch (Exception ex) {
                    // The log line runs before Dispose, while VendorName is still set.
                    Log.Model.Debug(ex, $"{provider.VendorName} provider failed");
                    try { provider.Dispose(); } catch { }
                }
            }

            // All providers failed
            return null;
        } catch (Exception ex) {
            Log.Model.Warn(ex, "GPU memory provider creation failed");
            return null;
        }
    }

    /// <summary>
    /// Creates the best available GPU memory provider, using highest priority GPU.
    /// Returns null if no GPU is available or monitoring fails.
    /// </summary>
    /// <returns>GPU memory provider, or null if unavailable</returns>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public static IGpuMemoryProvider? CreateBestMemoryProvider() {
        try {
            // Enumerate GPUs and select highest priority one
            using var factory = new Factory1();
            var adapters = factory.Adapters1;

            if (adapters.Length == 0) {
                return null;
            }

            // Find highest priority GPU
            var deviceList = new List<(String Description, Int32 Index, Int32 Priority, GpuVendorDetection.GpuVendor Vendor)>();
            // Each adapter is disposed once its description is read, so only indices remain for
            // CreateMemoryProvider, which enumerates again.
            for (var i = 0; i < adapters.Length; i++) {
                var desc = adapters[i].Description1.Description;
                var vendor = GpuVendorDetection.GetVendor(desc);
                var priority = GpuVendorDetection.GetPriority(vendor);
                deviceList.Add((desc, i, priority, vendor));
                adapters[i].Dispose();
            }

            // Select lowest priority value (highest priority)
            var best = deviceList.OrderBy(device => device.Priority).FirstOrDefault();

            // Priority int.MaxValue on the top entry means no adapter has a usable rank, so
            // monitoring is not started.
            if (best.Priority == int.MaxValue) {
                return null;
            }

            return CreateMemoryProvider(best.Index);
        } catch (Exception ex) {
            Log.Model.Warn(ex, "GPU memory monitoring initialization failed");
            return null;
        }
    }

    /// <summary>
    /// Gets the DXGI adapter that the user's recording-adapter vendor preference
    /// points at, for NVENC session placement. The adapter is selected and
    /// resolved through <see cref="GpuTopologyService"/>.
    /// </summary>
    /// <param name="pref">Vendor family preference.</param>
    /// <returns>The selected DXGI adapter, or null to let NVENC default-select.</returns>
    public static Adapter? GetRecordingAdapter(AdapterVendorPreference pref) {
        // Default hands NVENC no adapter and lets it select its own default.
        if (pref == AdapterVendorPreference.Default) return null;

        try {
            var topology = GpuTopologyService.Default;
            var identity = topology.SelectForVendor(pref);
            if (identity == null) {
                Log.Video.Info($"No adapter matches preference {pref}");
                return null;
            }
            // The returned Adapter belongs to the caller, who must dispose it.
            return topology.ResolveAdapter(identity.Value);
        } catch (Exception ex) {
            Log.Video.Warn(ex, "Recording adapter selection failed");
            return null;
        }
    }

    /// <summary>
    /// Pure selection logic, kept testable without touching DXGI.
    /// </summary>
    [Obsolete("Use GpuTopologyService.SelectFromList")]
    internal static int? SelectAdapterIndex(
        IReadOnlyList<(String Description, GpuVendorDetection.GpuVendor Vendor)> adapters,
        AdapterVendorPreference pref) {
        if (adapters.Count == 0) return null;

        switch (pref) {
            case AdapterVendorPreference.Auto: {
                // Same ranking as GetBestGpuDevice(), skipping Microsoft Basic Render Driver.
                var best = -1;
                var bestRank = int.MaxValue;
                for (var i = 0; i < adapters.Count; i++) {
                    var (desc, vendor) = adapters[i];
                    if (IsBlacklistedGpu(desc)) continue;
                    var rank = GpuVendorDetection.GetPriority(vendor);
                    // A strict less-than keeps the first adapter among equal ranks, so enumeration
                    // order breaks ties.
                    if (rank < bestRank) { bestRank = rank; best = i; }
                }

                return best < 0 ? null : best;
            }
            case AdapterVendorPreference.Nvidia: {
                // Vendor preferences return the first adapter of that vendor in enumeration order,
                // not the highest ranked one.
                for (var i = 0; i < adapters.Count; i++) {
                    if (adapters[i].Vendor == GpuVendorDetection.GpuVendor.Nvidia) return i;
                }

                return null;
            }
            case AdapterVendorPreference.Intel: {
                for (var i = 0; i < adapters.Count; i++) {
                    var vendor = adapters[i].Vendor;
                    if (vendor == GpuVendorDetection.GpuVendor.IntelArc ||
                        vendor == GpuVendorDetection.GpuVendor.IntelIntegrated) return i;
                }

                return null;
            }
            case AdapterVendorPreference.Amd: {
                for (var i = 0; i < adapters.Count; i++) {
                    if (adapters[i].Vendor == GpuVendorDetection.GpuVendor.Amd) return i;
                }

                return null;
            }
            default:
                return null;
        }
    }

    /// <summary>
    /// Gets GPU description (model name) for a specific device index.
    /// </summary>
    /// <param name="deviceIndex">GPU device index</param>
    /// <returns>GPU description, or null if not available</returns>
    private static String? GetGpuDescription(Int32 deviceIndex) {
        try {
            using var factory = new Factory1();
            var adapters = factory.Adapters1;

            // An index out of range skips the disposal loop, leaving those adapters to the
            // finalizer.
            if (deviceIndex >= 0 && deviceIndex < adapters.Length) {
                var description = adapters[deviceIndex].Description1.Description;

                // Dispose all adapters
                foreach (var adapter in adapters) {
                    adapter.Dispose();
                }

                return description;
            }
        } catch {
            // Ignore errors
        }

        return null;
    }
}
