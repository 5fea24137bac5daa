using Vanara.PInvoke;

namespace MelraLin.Win32.InteropHelpers;

/// <summary>
/// A native window by its handle. Invalidate re-reads the width and height of the resizing border
/// that a maximized window pushes past the monitor edge.
/// </summary>
public sealed class Window
{
    public Window(HWND handle)
    {
        Handle = handle;
        Invalidate();
    }

    public HWND Handle { get; }

    public int NonClientBorderWidth { get; private set; }

    public int NonClientBorderHeight { get; private set; }

    public void Invalidate()
    {
        int padded = User32.GetSystemMetrics(User32.SystemMetric.SM_CXPADDEDBORDER);
        NonClientBorderWidth = User32.GetSystemMetrics(User32.SystemMetric.SM_CXSIZEFRAME) + padded;
        NonClientBorderHeight = User32.GetSystemMetrics(User32.SystemMetric.SM_CYSIZEFRAME) + padded;
    }

    public Monitor GetCurrentMonitor() => Monitor.FromWindow(Handle, User32.MonitorFlags.MONITOR_DEFAULTTONEAREST);
}
