using Vanara.PInvoke;

namespace MelraLin.Win32.InteropHelpers;

/// <summary>
/// One display monitor. TryRefresh reads its bounds, work area (both in device pixels) and DPI;
/// until then they are empty.
/// </summary>
public sealed class Monitor
{
    private readonly HMONITOR _handle;

    private Monitor(HMONITOR handle)
    {
        _handle = handle;
    }

    public static Monitor FromWindow(HWND hwnd, User32.MonitorFlags flags) => new(User32.MonitorFromWindow(hwnd, flags));

    public static Monitor FromHandle(HMONITOR handle) => new(handle);

    public RECT Bounds { get; private set; }

    public RECT WorkArea { get; private set; }

    public DpiInfo DPI { get; private set; } = DpiInfo.Default;

    /// <summary>False when there is no monitor or its information cannot be read.</summary>
    public bool TryRefresh()
    {
        if (_handle.IsNull)
            return false;

        var info = new User32.MONITORINFO { cbSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf<User32.MONITORINFO>() };
        if (!User32.GetMonitorInfo(_handle, ref info))
            return false;

        Bounds = info.rcMonitor;
        WorkArea = info.rcWork;
        DPI = ReadDpi(_handle);
        return true;
    }

    /// <summary>The effective DPI of the monitor, or the system DPI when it cannot be read.</summary>
    internal static DpiInfo ReadDpi(HMONITOR monitor)
    {
        if (!monitor.IsNull && SHCore.GetDpiForMonitor(monitor, SHCore.MONITOR_DPI_TYPE.MDT_EFFECTIVE_DPI, out var x, out var y).Succeeded)
            return new DpiInfo((int)x, (int)y);
        return SystemDpi.DPI;
    }
}
