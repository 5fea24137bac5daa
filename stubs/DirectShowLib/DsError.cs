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

        /// <summary>
        /// The text DirectShow has for an HRESULT, or null when it has none. The DirectShow error table
        /// (quartz.dll) is not here, so there is never a text.
        /// </summary>
        public static string GetErrorText(int hr)
        {
            return null;
        }
    }
}
