// Stand-in for Vanara.PInvoke.User32: the user32.dll functions, enums and structures that the code calls,
// as plain P/Invoke declarations.
using System;
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static class User32
    {
        private const string Lib = "user32.dll";

        /// <summary>Which monitor MonitorFromWindow/MonitorFromRect return when the window or rectangle is on none.</summary>
        public enum MonitorFlags : uint
        {
            MONITOR_DEFAULTTONULL = 0,
            MONITOR_DEFAULTTOPRIMARY = 1,
            MONITOR_DEFAULTTONEAREST = 2,
        }

        /// <summary>Values for GetSystemMetrics.</summary>
        public enum SystemMetric
        {
            /// <summary>
            /// Only a few metrics are named here, unlike Vanara's full list; other indices need a
            /// cast.
            /// </summary>
            SM_CXSCREEN = 0,
            SM_CYSCREEN = 1,
            SM_CXSIZEFRAME = 32,
            SM_CYSIZEFRAME = 33,
            SM_CXVIRTUALSCREEN = 78,
            SM_CYVIRTUALSCREEN = 79,
            SM_CXPADDEDBORDER = 92,
        }

        /// <summary>Window messages handled by the window procedures.</summary>
        public enum WindowMessage
        {
            WM_MOVE = 0x0003,
            WM_SIZE = 0x0005,
            WM_GETMINMAXINFO = 0x0024,
            WM_ENTERSIZEMOVE = 0x0231,
            WM_EXITSIZEMOVE = 0x0232,
            WM_DPICHANGED = 0x02E0,
        }

        /// <summary>Monitor rectangles in device pixels, as GetMonitorInfo fills them.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MONITORINFO
        {
            public uint cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public uint dwFlags;
        }

        /// <summary>Flags of a WINDOWPLACEMENT.</summary>
        [Flags]
        public enum WindowPlacementFlags : uint
        {
        }

        /// <summary>Show state and the minimized, maximized and restored positions of a window.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPLACEMENT
        {
            public uint length;
            /// <summary>
            /// This stub's WindowPlacementFlags names no values, unlike Vanara, which defines the
            /// Win32 WPF_ flags; any flag has to be given as a cast number.
            /// </summary>
            public WindowPlacementFlags flags;
            public ShowWindowCommand showCmd;
            public POINT ptMinPosition;
            public POINT ptMaxPosition;
            public RECT rcNormalPosition;
        }

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowPlacement(HWND hWnd, ref WINDOWPLACEMENT lpwndpl);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPlacement(HWND hWnd, in WINDOWPLACEMENT lpwndpl);

        [DllImport(Lib)]
        public static extern HWND GetActiveWindow();

        [DllImport(Lib)]
        public static extern HWND GetDesktopWindow();

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(HWND hWnd, out RECT lpRect);

        [DllImport(Lib)]
        public static extern int GetSystemMetrics(SystemMetric nIndex);

        [DllImport(Lib)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWindow(HWND hWnd);

        [DllImport(Lib)]
        public static extern HMONITOR MonitorFromWindow(HWND hwnd, MonitorFlags dwFlags);

        [DllImport(Lib)]
        public static extern HMONITOR MonitorFromRect(in RECT lprc, MonitorFlags dwFlags);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetMonitorInfo(HMONITOR hMonitor, ref MONITORINFO lpmi);

        [DllImport(Lib)]
        public static extern uint GetDpiForSystem();

        /// <summary>Window and client rectangles, styles and border sizes of a window, as GetWindowInfo fills them.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWINFO
        {
            public uint cbSize;
            public RECT rcWindow;
            public RECT rcClient;
            public uint dwStyle;
            public uint dwExStyle;
            public uint dwWindowStatus;
            public uint cxWindowBorders;
            public uint cyWindowBorders;
            public ushort atomWindowType;
            public ushort wCreatorVersion;
        }

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowInfo(HWND hwnd, ref WINDOWINFO pwi);

        /// <summary>Buttons, icon and behaviour of a MessageBox.</summary>
        [Flags]
        public enum MB_FLAGS : uint
        {
            MB_OK = 0x00000000,
            MB_ICONERROR = 0x00000010,
            MB_SETFOREGROUND = 0x00010000,
            MB_TOPMOST = 0x00040000,
        }

        [DllImport(Lib, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int MessageBox(HWND hWnd, string lpText, string lpCaption, MB_FLAGS uType);
    }
}
