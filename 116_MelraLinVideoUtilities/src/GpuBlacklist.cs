using SharpDX.DXGI;

namespace MelraLin.Video.Utilities;

/// <summary>
/// GPUs whose drivers the DirectX video filtering must not use, matched by adapter description.
/// </summary>
public static class GpuBlacklist
{
    /// <summary>
    /// Parts of adapter descriptions; an adapter whose description contains one of them is
    /// blacklisted (case-insensitive).
    /// </summary>
    private static readonly string[] BlacklistedDescriptions = [];

    public static bool CheckCanUseGpu(string description)
    {
        if (string.IsNullOrEmpty(description))
        {
            return true;
        }

        return !BlacklistedDescriptions.Any(b => description.Contains(b, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// With no adapter given, the device is created on the system's default (first) adapter, so
    /// that one is checked.
    /// </summary>
    public static bool CanUseAdapter(Adapter? adapter)
    {
        if (adapter is not null)
        {
            return CheckCanUseGpu(adapter.Description.Description);
        }

        using var factory = new Factory1();
        if (factory.GetAdapterCount1() == 0)
        {
            return false;
        }

        using var defaultAdapter = factory.GetAdapter1(0);
        return CheckCanUseGpu(defaultAdapter.Description.Description);
    }
}
