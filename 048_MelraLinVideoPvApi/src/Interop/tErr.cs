// Stand-in for the PvAPI native functions (device SDK, not served): the error codes the callers name.
namespace MelraLin.Video.PvApi.Interop;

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
