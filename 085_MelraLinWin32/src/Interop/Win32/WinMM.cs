using System;
using System.Runtime.InteropServices;

namespace MelraLin.Win32.Interop.Win32;

/// <summary>
/// The multimedia timer functions of winmm.dll.
/// </summary>
public static class WinMM
{
    private const string Lib = "winmm.dll";

    /// <summary>
    /// Called by the multimedia timer on its own thread: the timer id, a reserved message, the user
    /// value given to timeSetEvent and two reserved values.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void TimerEventHandler(uint id, uint msg, UIntPtr user, UIntPtr dw1, UIntPtr dw2);

    /// <summary>
    /// Starts a timer event; returns its id, or 0 when the timer could not be created.
    /// </summary>
    [DllImport(Lib, SetLastError = true)]
    public static extern uint timeSetEvent(uint delay, uint resolution, TimerEventHandler handler, ref uint user, uint eventType);

    [DllImport(Lib, SetLastError = true)]
    public static extern Vanara.PInvoke.WinMm.MMRESULT timeKillEvent(uint id);
}
