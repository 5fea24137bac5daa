using Vanara.PInvoke;

namespace MelraLin.Win32.CustomDispatcher;

/// <summary>
/// Sees a window message that reached the pump window; a value marks the message handled (and is
/// what the window procedure returns), null passes it on.
/// </summary>
public delegate nint? WindowMessageFilter(HWND hwnd, uint msg, nint wParam, nint lParam);
