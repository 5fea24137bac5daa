// Stand-in for the PvAPI native functions (Allied Vision PvAPI.dll, device SDK, not served): the interface a camera is attached by.
namespace TelnoRen.Video.Prosilica.GigE.Interop
{
    public enum tPvInterface : uint
    {
        eInterfaceFirewire = 1,
        eInterfaceEthernet = 2
    }
}
