using System.Runtime.InteropServices;
using Vanara.PInvoke;

namespace MelraLin.Win32.InteropHelpers;

/// <summary>
/// The WM_GETMINMAXINFO structure: maximized size and position and the tracking limits, in device pixels.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct MINMAXINFO
{
    public POINT reserved;
    public SIZE maxSize;
    public POINT maxPosition;
    public SIZE minTrackSize;
    public SIZE maxTrackSize;
}
