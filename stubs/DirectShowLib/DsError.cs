// Stand-in for DirectShowLib (COM interop for DirectShow): turning a failed HRESULT into an exception.
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public static class DsError
    {
        /// <summary>
        /// Throws the exception that belongs to a failure HRESULT (negative); success codes pass.
        /// </summary>
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
        }
    }
}
