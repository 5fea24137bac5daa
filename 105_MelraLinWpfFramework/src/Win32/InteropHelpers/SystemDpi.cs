using Vanara.PInvoke;

namespace MelraLin.Win32.InteropHelpers;

/// <summary>
/// The system DPI, read once; it changes only after the user signs in again.
/// </summary>
public static class SystemDpi
{
    private static readonly Lazy<DpiInfo> _dpi = new(() =>
    {
        var dpi = (int)User32.GetDpiForSystem();
        return dpi > 0 ? new DpiInfo(dpi, dpi) : DpiInfo.Default;
    });

    public static DpiInfo DPI => _dpi.Value;
}
