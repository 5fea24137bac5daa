// Stand-in for the PvAPI native functions (Allied Vision PvAPI.dll, device SDK, not served): the link events the callers register for.
namespace TelnoRen.Video.Prosilica.GigE.Interop
{
    public enum tLinkEvent : uint
    {
        eLinkAdd = 1,
        eLinkRemove
    }
}
