// Stand-in for Vanara.PInvoke.SHCore: the DPI functions of shcore.dll that the code calls, as plain P/Invoke declarations.
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static class SHCore
    {
        private const string Lib = "shcore.dll";

        public enum PROCESS_DPI_AWARENESS
        {
            PROCESS_DPI_UNAWARE = 0,
            PROCESS_SYSTEM_DPI_AWARE = 1,
            PROCESS_PER_MONITOR_DPI_AWARE = 2,
        }

        public enum MONITOR_DPI_TYPE
        {
            MDT_EFFECTIVE_DPI = 0,
            MDT_ANGULAR_DPI = 1,
            MDT_RAW_DPI = 2,
        }

        [DllImport(Lib)]
        public static extern HRESULT GetProcessDpiAwareness(HPROCESS hprocess, out PROCESS_DPI_AWARENESS value);

        [DllImport(Lib)]
        public static extern HRESULT SetProcessDpiAwareness(PROCESS_DPI_AWARENESS value);

        [DllImport(Lib)]
        public static extern HRESULT GetDpiForMonitor(HMONITOR hmonitor, MONITOR_DPI_TYPE dpiType, out uint dpiX, out uint dpiY);
    }
}
