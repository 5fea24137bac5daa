/*
 * Puts the multimedia timer calls for setting and killing timer events behind an interface, and
 * defines one-shot and periodic timer modes as unsigned values.
 */
using MelraLin.Win32;
using MelraLin.Win32.Interop.Win32;

using Vanara.PInvoke;

using static MelraLin.Win32.Interop.Win32.WinMM;

namespace MelraLin.Win32.Time;

internal interface IMultimediaTimerApi
{
    uint SetEvent(uint delayMs, uint resolutionMs, TimerEventHandler handler, uint flags);
    Vanara.PInvoke.WinMm.MMRESULT KillEvent(uint timerId);
}

public enum TimerMode : uint
{
    OneShot = 0,
    Periodic = 1
}
