/*
 * Forwards timer creation and cancellation to the WinMM timeSetEvent and timeKillEvent calls,
 * through one shared instance.
 */
using MelraLin.Win32.Interop.Win32;
using Vanara.PInvoke;
using TimerEventProc = MelraLin.Win32.Interop.Win32.WinMM.TimerEventHandler;

namespace MelraLin.Win32.Time
{
    sealed class MultimediaTimerApi : IMultimediaTimerApi
    {
        public static readonly MultimediaTimerApi Instance = new MultimediaTimerApi();

        public uint SetEvent(
          uint delayMs,
          uint resolutionMs,
          TimerEventProc handler,
          uint flags)
        {
            // The user context is always zero, so handlers cannot tell timers apart by it. The
            // return value is the id that KillEvent takes.
            uint userCtx = 0;
            return WinMM.timeSetEvent(delayMs, resolutionMs, handler, ref userCtx, flags);
        }

        public WinMm.MMRESULT KillEvent(uint timerId)
        {
            return WinMM.timeKillEvent(timerId);
        }
    }
}
