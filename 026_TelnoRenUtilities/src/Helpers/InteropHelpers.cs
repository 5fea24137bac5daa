using System;
using System.Runtime.InteropServices;

namespace TelnoRen.Utilities.Helpers
{
    /// <summary>
    /// Helpers for reading unmanaged memory.
    /// </summary>
    public static class InteropHelpers
    {
        /// <summary>
        /// Reads a T laid out at ptr; a zero pointer gives the default (null for a class).
        /// </summary>
        public static T PtrToStruct<T>(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
            {
                return default(T);
            }
            return Marshal.PtrToStructure<T>(ptr);
        }
    }
}
