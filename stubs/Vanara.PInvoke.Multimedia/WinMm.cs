// Stand-in for Vanara.PInvoke.Multimedia (WinMm): the multimedia timer functions of winmm.dll that the code calls,
// as plain P/Invoke declarations.
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static class WinMm
    {
        private const string Lib = "winmm.dll";

        /// <summary>Result code of the multimedia functions.</summary>
        public enum MMRESULT : uint
        {
            MMSYSERR_NOERROR = 0,
            MMSYSERR_ERROR = 1,
            MMSYSERR_INVALPARAM = 11,
            TIMERR_NOCANDO = 97,
        }

        /// <summary>Resolution range of the multimedia timer, in milliseconds.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TIMECAPS
        {
            public uint wPeriodMin;
            public uint wPeriodMax;
        }

        [DllImport(Lib)]
        public static extern MMRESULT timeGetDevCaps(out TIMECAPS ptc, uint cbtc);

        [DllImport(Lib)]
        public static extern MMRESULT timeBeginPeriod(uint uPeriod);

        [DllImport(Lib)]
        public static extern MMRESULT timeEndPeriod(uint uPeriod);

        [DllImport(Lib)]
        public static extern uint timeGetTime();
    }
}
