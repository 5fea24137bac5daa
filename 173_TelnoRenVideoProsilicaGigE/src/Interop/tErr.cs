// Stand-in for the PvAPI native functions (Allied Vision PvAPI.dll, device SDK, not served): the error codes the callers name.
namespace TelnoRen.Video.Prosilica.GigE.Interop
{
    public enum tErr : uint
    {
        eErrSuccess = 0,
        ePvErrSuccess = eErrSuccess,
        eErrBadParameter,
        eErrCancelled,
        eErrDataLost,
        eErrDataMissing,
        eErrNotFound,
        eErrUnplugged
    }
}
