using SharpDX.DXGI;

namespace MelraLin.Video.Core.GPU;

/// <summary>
/// Typed snapshot of an adapter's identity, built from SharpDX's DXGI wrapper.
/// Equality and hashing are based on the adapter LUID.
/// </summary>
public readonly struct AdapterIdentity : IEquatable<AdapterIdentity>
{
    /// <summary>
    /// PCI vendor ID values.
    /// </summary>
    public const int VendorIdNvidia = 0x10DE;
    public const int VendorIdAmd = 0x1002;
    public const int VendorIdAmdAlt = 0x1022;
    public const int VendorIdIntel = 0x8086;
    public const int VendorIdMicrosoft = 0x1414;

    public AdapterIdentity(
        long luid, int vendorId, int deviceId, GpuVendorDetection.GpuVendor vendor,
        string description, long dedicatedVideoMemoryBytes, int dxgiIndex,
        Version? userModeDriverVersion = null)
    {
        Luid = luid;
        VendorId = vendorId;
        DeviceId = deviceId;
        Vendor = vendor;
        Description = description ?? string.Empty;
        DedicatedVideoMemoryBytes = dedicatedVideoMemoryBytes;
        DxgiIndex = dxgiIndex;
        UserModeDriverVersion = userModeDriverVersion;
    }

    public long Luid { get; }
    public int VendorId { get; }
    public int DeviceId { get; }
    public GpuVendorDetection.GpuVendor Vendor { get; }
    public string Description { get; }
    public long DedicatedVideoMemoryBytes { get; }

    /// <summary>
    /// Index of this adapter in the DXGI factory enumeration pass it was read from.
    /// </summary>
    public int DxgiIndex { get; }

    /// <summary>
    /// Version of the user-mode driver for this adapter, decoded from the four 16-bit
    /// fields packed into the 64-bit value returned by the interface support query.
    /// </summary>
    public Version? UserModeDriverVersion { get; }

    /// <summary>
    /// A zero LUID marks a default-constructed struct, not a real adapter.
    /// </summary>
    public bool IsEmpty => Luid == 0;

    /// <summary>
    /// Builds an identity from a DXGI <see cref="Adapter"/>. Caller is responsible for
    /// disposing the Adapter.
    /// </summary>
    public static AdapterIdentity FromAdapter(Adapter adapter, int dxgiIndex)
    {
        ArgumentNullException.ThrowIfNull(adapter);

        var desc = adapter.Description;
        // The fixed-size description buffer is padded with NULs, which are trimmed so it compares
        // and prints cleanly.
        var name = desc.Description?.TrimEnd('\0') ?? string.Empty;
        var vendor = ClassifyVendor(desc.VendorId, name);

        return new AdapterIdentity(
            luid: desc.Luid,
            vendorId: desc.VendorId,
            deviceId: desc.DeviceId,
            vendor: vendor,
            description: name,
            dedicatedVideoMemoryBytes: (long)desc.DedicatedVideoMemory,
            dxgiIndex: dxgiIndex,
            userModeDriverVersion: TryGetUserModeDriverVersion(adapter));
    }

    /// <summary>
    /// Best-effort UMD version query via <see cref="Adapter"/>.IsInterfaceSupported.
    /// Returns null rather than throwing if the query fails or is not supported.
    /// </summary>
    public static Version? TryGetUserModeDriverVersion(Adapter adapter)
    {
        ArgumentNullException.ThrowIfNull(adapter);

        try
        {
            // The UMD version comes back as the out value of the Device interface support query. A
            // false result leaves no usable version.
            if (!adapter.IsInterfaceSupported<SharpDX.DXGI.Device>(out long umdVersion))
            {
                return null;
            }

            return DecodeUmdVersion(umdVersion);
        }
        catch (Exception)
        {
            // Not worth failing hard over — this is a diagnostics/richness field,
            // not something downstream code requires to proceed.
            return null;
        }
    }

    /// <summary>
    /// The UMD version packs four 16-bit fields into a 64-bit value:
    /// [63:48] Major, [47:32] Minor, [31:16] Release, [15:0] Build. They are decoded
    /// in that order into Version(Major, Minor, Build, Revision).
    /// </summary>
    public static Version DecodeUmdVersion(long umdVersion)
    {
        // Each shift-and-mask pulls out one 16-bit field. For example, 0x001E_0000_000E_1234
        // decodes to 30.0.14.4660.
        int major = (int)((umdVersion >> 48) & 0xFFFF);
        int minor = (int)((umdVersion >> 32) & 0xFFFF);
        int release = (int)((umdVersion >> 16) & 0xFFFF);
        int build = (int)(umdVersion & 0xFFFF);
        return new Version(major, minor, release, build);
    }

    /// <summary>
    /// PCI vendor → vendor enum. Intel adapters are split into Arc and integrated by
    /// description; a VendorId of 0 is classified by description alone; any other
    /// vendor ID is unknown.
    /// </summary>
    public static GpuVendorDetection.GpuVendor ClassifyVendor(int vendorId, string description)
    {
        switch (vendorId)
        {
            case VendorIdNvidia:
                return GpuVendorDetection.GpuVendor.Nvidia;
            case VendorIdAmd:
            case VendorIdAmdAlt:
                return GpuVendorDetection.GpuVendor.Amd;
            // Intel covers both discrete and integrated parts. Anything that the description check
            // does not flag as Arc is treated as integrated.
            case VendorIdIntel:
                var intelVendor = GpuVendorDetection.GetVendor(description);
                return intelVendor == GpuVendorDetection.GpuVendor.IntelArc
                    ? GpuVendorDetection.GpuVendor.IntelArc
                    : GpuVendorDetection.GpuVendor.IntelIntegrated;
            case VendorIdMicrosoft:
                return GpuVendorDetection.GpuVendor.MicrosoftBasicRender;
            // A zero vendor ID gives no PCI hint, so the decision falls back entirely to the
            // description text.
            case 0:
                return GpuVendorDetection.GetVendor(description);
            default:
                return GpuVendorDetection.GpuVendor.Unknown;
        }
    }

    /// <summary>
    /// Identity rests on LUID alone, so two snapshots of the same adapter compare equal even if
    /// their description, driver or index differ.
    /// </summary>
    public bool Equals(AdapterIdentity other) => Luid == other.Luid;

    public override bool Equals(object? obj) => obj is AdapterIdentity other && Equals(other);

    public override int GetHashCode() => Luid.GetHashCode();

    public static bool operator ==(AdapterIdentity a, AdapterIdentity b) => a.Equals(b);
    public static bool operator !=(AdapterIdentity a, AdapterIdentity b) => !a.Equals(b);

    public override string ToString()
    {
        // Integer division rounds down to whole MiB. For example, 8,589,934,592 bytes gives 8192.
        var vramMb = DedicatedVideoMemoryBytes / (1024 * 1024);
        var driverVer = UserModeDriverVersion?.ToString() ?? "unknown";
        return $"{Description} [VendorId=0x{VendorId:X4} DeviceId=0x{DeviceId:X4} LUID=0x{Luid:X16} VRAM={vramMb}MiB Driver={driverVer}]";
    }
}
