// Stand-in for DirectShowLib (COM interop for DirectShow): releasing a held COM object.
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public static class ComUtils
    {
        /// <summary>
        /// Releases the reference if it is a COM object and clears the variable, so it is released
        /// once only. A plain managed object is only cleared.
        /// </summary>
        public static void ReleaseComObject<T>(ref T obj) where T : class
        {
            if (obj != null && Marshal.IsComObject(obj))
            {
                Marshal.ReleaseComObject(obj);
            }
            obj = null;
        }

        /// <summary>
        /// Releases one reference of a COM object and returns the references left; a plain managed object or
        /// null has none (0).
        /// </summary>
        public static int ReleaseComObject(object obj)
        {
            return obj != null && Marshal.IsComObject(obj) ? Marshal.ReleaseComObject(obj) : 0;
        }

        /// <summary>
        /// Releases every reference of the variable's COM object and clears the variable.
        /// </summary>
        public static void FinalReleaseComObject<T>(ref T obj) where T : class
        {
            if (obj != null && Marshal.IsComObject(obj))
            {
                Marshal.FinalReleaseComObject(obj);
            }
            obj = null;
        }
    }
}
