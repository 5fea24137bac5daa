namespace MelraLin.Win32.InteropHelpers;

/// <summary>
/// Splits a packed message parameter into its 16-bit halves.
/// </summary>
public static class InteropUtils
{
    public static int LOWORD(int value) => value & 0xFFFF;

    public static int HIWORD(int value) => (value >> 16) & 0xFFFF;
}
