/*
 * Declares the user32 calls a message-only window needs. The usual order is to register a
 * WNDCLASSEX that points at a WndProc, then create a window under HWND_MESSAGE using that class
 * name. Next, pump GetMessage, TranslateMessage and DispatchMessage until the loop ends, and
 * finish with DestroyWindow and UnregisterClass. Other threads can reach the window through
 * PostMessage, for example with WM_CLOSE or messages numbered from WM_APP.
 */
using System;
using System.Runtime.InteropServices;

namespace MelraLin.Win32.Interop.Win32;

/// <summary>
/// The user32 functions a message-only window and its message loop need.
/// </summary>
public static class User32MessageWindow
{
    private const string Lib = "user32.dll";

    /// <summary>
    /// The parent that makes a window message-only (HWND_MESSAGE).
    /// </summary>
    public static readonly IntPtr HWND_MESSAGE = new(-3);

    public const uint WM_CLOSE = 0x0010;
    public const uint WM_DESTROY = 0x0002;
    public const uint WM_APP = 0x8000;

    /// <summary>
    /// Native code sees this delegate only as the lpfnWndProc pointer, so the caller must keep the
    /// delegate referenced while the window exists, or the garbage collector may collect it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate IntPtr WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WNDCLASSEX
    {
        /// <summary>
        /// Set this to Marshal.SizeOf&lt;WNDCLASSEX&gt;() before calling RegisterClassEx, or the
        /// call fails.
        /// </summary>
        public uint cbSize;
        public uint style;
        public IntPtr lpfnWndProc;
        public int cbClsExtra;
        public int cbWndExtra;
        public IntPtr hInstance;
        public IntPtr hIcon;
        public IntPtr hCursor;
        public IntPtr hbrBackground;
        public string lpszMenuName;
        public string lpszClassName;
        public IntPtr hIconSm;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MSG
    {
        public IntPtr hwnd;
        public uint message;
        public IntPtr wParam;
        public IntPtr lParam;
        public uint time;
        /// <summary>
        /// ptX and ptY stand in for the Win32 POINT pt, which keeps the field layout the same as
        /// MSG.
        /// </summary>
        public int ptX;
        public int ptY;
    }

    [DllImport(Lib, SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern ushort RegisterClassEx(ref WNDCLASSEX lpwcx);

    [DllImport(Lib, SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern bool UnregisterClass(string lpClassName, IntPtr hInstance);

    [DllImport(Lib, SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern IntPtr CreateWindowEx(uint dwExStyle, string lpClassName, string lpWindowName, uint dwStyle,
        int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);

    [DllImport(Lib, SetLastError = true)]
    public static extern bool DestroyWindow(IntPtr hWnd);

    [DllImport(Lib, CharSet = CharSet.Unicode)]
    public static extern IntPtr DefWindowProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// Returns a positive value for a message, 0 once WM_QUIT arrives and -1 on error, so a loop
    /// should continue only while the result is above 0.
    /// </summary>
    [DllImport(Lib, SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern int GetMessage(out MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax);

    [DllImport(Lib)]
    public static extern bool TranslateMessage(ref MSG lpMsg);

    [DllImport(Lib, CharSet = CharSet.Unicode)]
    public static extern IntPtr DispatchMessage(ref MSG lpMsg);

    [DllImport(Lib, SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// Posts WM_QUIT to the calling thread's queue, which makes GetMessage on that thread return 0.
    /// </summary>
    [DllImport(Lib)]
    public static extern void PostQuitMessage(int nExitCode);
}
