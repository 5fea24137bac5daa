/*
 * Picks a graphics adapter by listing the DXGI adapters, ranking them by substrings in their
 * descriptions, and dropping any that GpuBlacklist rejects. It returns the adapter's enumeration
 * index, or -1 when no adapter passes.
 */
using MotionCatalyst.Logging;

using System.Collections.Generic;
using System.Linq;

namespace MelraLin.Video.Utilities;

public static class GpuHelper
{
    public static int GetBestGpuDevice()
    {
        // Filtering keeps the ranked order, so element 0 is the highest-ranked allowed adapter.
        var devices = GetGpuDevices()
            .Where(v => GpuBlacklist.CheckCanUseGpu(v.Description))
            .ToArray();
        if (0 == devices.Length)
        {
            return -1;
        }

        return devices[0].DeviceId;
    }

    public static List<GpuDevice> GetGpuDevices()
    {
        using var factory = new SharpDX.DXGI.Factory1();

        // Starts empty so the finally loop has nothing to dispose if reading Adapters throws.
        SharpDX.DXGI.Adapter[] devices = [];
        try
        {
            devices = factory.Adapters;

            // ToList runs before finally disposes the adapters. Index is the position in
            // factory.Adapters, and the stable OrderBy keeps enumeration order among equal ranks.
            return devices
                .Select((dev, index) => new GpuDevice(dev.Description.Description, index))
                .OrderBy(GetPreferredDevice)
                .ToList();
        }
        finally
        {
            foreach (var dev in devices)
            {
                dev.Dispose();
            }
        }
    }

    /// <summary>
    /// Lower ranks sort first. Unmatched descriptions get 3, ahead of the basic render driver at
    /// int.MaxValue. The Contains checks are case-sensitive.
    /// </summary>
    private static int GetPreferredDevice(GpuDevice device)
    {
        if (device.Description.Contains("NVIDIA"))
        {
            return 0;
        }

        if (device.Description.Contains("AMD"))
        {
            return 1;
        }

        if (device.Description.Contains("Intel Arc"))
        {
            return 2;
        }

        if (device.Description.Contains("Microsoft Basic Render Driver"))
        {
            return int.MaxValue;
        }

        return 3;
    }

    public record struct GpuDevice(string Description, int DeviceId);
}
