// Stand-in for the PvAPI native functions (Allied Vision PvAPI.dll, device SDK, not served): the camera access modes the callers open with.
namespace TelnoRen.Video.Prosilica.GigE.Interop
{
    public enum tAccessFlags : uint
    {
        eAccessMaster = 4
    }
}
