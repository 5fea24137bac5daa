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
    }
}
