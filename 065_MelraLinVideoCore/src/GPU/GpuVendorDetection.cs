namespace MelraLin.Video.Core.GPU;

/// <summary>
/// Detects GPU vendor from adapter description strings.
/// Pure string logic -- safe to call without any SharpDX adapter reference.
/// </summary>
public static class GpuVendorDetection
{
    /// <summary>
    /// Values other than MicrosoftBasicRender follow declaration order; GetPriority, not the
    /// numeric value, decides selection order.
    /// </summary>
    public enum GpuVendor
    {
        /// <summary>Adapter description did not match any known pattern.</summary>
        Unknown,

        /// <summary>NVIDIA discrete GPU (GeForce, Quadro, Tesla, RTX, GTX).</summary>
        Nvidia,

        /// <summary>AMD discrete GPU (Radeon RX, Vega, Navi, etc.).</summary>
        Amd,

        /// <summary>Intel Arc discrete GPU (A-series).</summary>
        IntelArc,

        /// <summary>Intel integrated graphics (UHD, Iris, older HD Graphics).</summary>
        IntelIntegrated,

        /// <summary>
        /// Microsoft Basic Render / software WARP adapter.
        /// Sorted to sentinel value 99; only used when nothing else is available.
        /// </summary>
        MicrosoftBasicRender = 99
    }

    /// <summary>
    /// Classifies an adapter description string.
    /// Checks more specific patterns before the generic Intel catch-all.
    /// </summary>
    public static GpuVendor GetVendor(string? description)
    {
        // Null, empty or whitespace-only descriptions are Unknown.
        if (string.IsNullOrWhiteSpace(description))
            return GpuVendor.Unknown;

        // Matching is substring-based on the upper-cased text, so short tokens like "ATI" or "RTX"
        // also match inside longer words.
        string upper = description.ToUpperInvariant();

        // NVIDIA -- check marketing family names explicitly.
        if (upper.Contains("NVIDIA") || upper.Contains("GEFORCE") ||
            upper.Contains("QUADRO") || upper.Contains("TESLA") ||
            upper.Contains("RTX") || upper.Contains("GTX"))
            return GpuVendor.Nvidia;

        // AMD -- Radeon series and chip family codenames.
        if (upper.Contains("AMD") || upper.Contains("ATI") ||
            upper.Contains("RADEON") || upper.Contains("RYZEN") ||
            upper.Contains("VEGA") || upper.Contains("NAVI") ||
            upper.Contains("RDNA") || upper.Contains("FIREPRO") ||
            upper.Contains("RX "))
            return GpuVendor.Amd;

        // Intel Arc discrete -- more specific than the generic "Intel" catch-all.
        if (upper.Contains("INTEL ARC") || upper.Contains("ARC A") || upper.Contains("INTEL XE"))
            return GpuVendor.IntelArc;

        // Microsoft Basic Render (WARP / software fallback).
        if (upper.Contains("MICROSOFT BASIC RENDER") ||
            upper.Contains("BASIC DISPLAY ADAPTER") ||
            upper.Contains("BASIC RENDER DRIVER"))
            return GpuVendor.MicrosoftBasicRender;

        // Intel integrated graphics -- generic Intel catch-all, checked last.
        if (upper.Contains("INTEL") || upper.Contains("HD GRAPHICS") ||
            upper.Contains("IRIS") || upper.Contains("UHD GRAPHICS") ||
            upper.Contains("INTEL(R) GRAPHICS"))
            return GpuVendor.IntelIntegrated;

        // Reached by any description matching none of the tokens above, e.g. a plain virtual
        // display adapter.
        return GpuVendor.Unknown;
    }

    /// <summary>
    /// Returns a numeric priority for adapter selection ordering.
    /// Lower is preferred. NVIDIA &lt; AMD &lt; IntelArc &lt; IntelIntegrated &lt; Unknown &lt; MicrosoftBasicRender.
    /// </summary>
    public static int GetPriority(GpuVendor vendor) => vendor switch
    {
        GpuVendor.Nvidia              => 0,
        GpuVendor.Amd                 => 1,
        GpuVendor.IntelArc            => 2,
        GpuVendor.IntelIntegrated     => 3,
        GpuVendor.Unknown             => 4,
        GpuVendor.MicrosoftBasicRender => int.MaxValue,
        _                             => 5
    };

    /// <summary>Overload that accepts the raw description string.</summary>
    public static int GetPriority(string? description) => GetPriority(GetVendor(description));

    /// <summary>
    /// True when the vendor exposes a vendor-specific API for querying
    /// dedicated memory usage.
    /// </summary>
    public static bool SupportsDedicatedMemoryApi(GpuVendor vendor) => vendor switch
    {
        GpuVendor.Nvidia => true,
        GpuVendor.Amd    => true,
        _                => false
    };

    /// <summary>Human-readable name for UI / logging.</summary>
    public static string GetFriendlyName(GpuVendor vendor) => vendor switch
    {
        GpuVendor.Nvidia              => "NVIDIA",
        GpuVendor.Amd                 => "AMD",
        GpuVendor.IntelArc            => "Intel Arc",
        GpuVendor.IntelIntegrated     => "Intel Integrated",
        GpuVendor.MicrosoftBasicRender => "Microsoft Basic Render",
        GpuVendor.Unknown             => "Unknown",
        _                             => "Unrecognized"
    };
}
