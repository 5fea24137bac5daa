using System.Runtime.InteropServices;

namespace MelraLin.Win32.InteropHelpers;

/// <summary>
/// Reads structures laid out in unmanaged memory.
/// </summary>
public static class StructHelpers
{
    /// <summary>
    /// Reads a T laid out at ptr; a zero pointer gives the default (null for a class).
    /// </summary>
    public static T? PtrToStruct<T>(IntPtr ptr)
    {
        if (ptr == IntPtr.Zero)
        {
            return default;
        }
        return Marshal.PtrToStructure<T>(ptr);
    }
}
