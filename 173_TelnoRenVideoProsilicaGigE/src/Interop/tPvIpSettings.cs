// Stand-in for the PvAPI native functions (Allied Vision PvAPI.dll, device SDK, not served): the IP settings of a camera,
// read whole; the callers name none of its fields.
using System.Runtime.InteropServices;

namespace TelnoRen.Video.Prosilica.GigE.Interop
{
    [StructLayout(LayoutKind.Sequential)]
    public struct tPvIpSettings
    {
    }
}
