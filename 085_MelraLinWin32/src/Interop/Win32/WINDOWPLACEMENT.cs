using System;
using System.Runtime.InteropServices;

namespace MelraLin.Win32.Interop.Win32;

/// <summary>
/// The Win32 WINDOWPLACEMENT structure: show state and the minimized, maximized and restored
/// positions of a window, as GetWindowPlacement/SetWindowPlacement use it. Settings files keep it to
/// put a window back where it was. Fields keep the Win32 layout and order.
/// </summary>
[Serializable]
[StructLayout(LayoutKind.Sequential)]
public struct WINDOWPLACEMENT
{
    public uint length;
    public uint flags;
    public uint showCmd;
    public POINT minPosition;
    public POINT maxPosition;
    public RECT normalPosition;

    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}
