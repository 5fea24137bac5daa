using System.Windows;
using Vanara.PInvoke;

namespace MelraLin.Win32.InteropHelpers;

/// <summary>
/// Reads the DPI of the monitor that a screen rectangle (in device pixels) lies on.
/// </summary>
public static class DpiChecker
{
    public static DpiInfo GetDpiFromRect(Rect rect)
    {
        var r = new RECT((int)rect.Left, (int)rect.Top, (int)rect.Right, (int)rect.Bottom);
        var monitor = User32.MonitorFromRect(r, User32.MonitorFlags.MONITOR_DEFAULTTONEAREST);
        return Monitor.ReadDpi(monitor);
    }
}
