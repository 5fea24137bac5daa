// Stand-in for the PvAPI native functions (device SDK, not served): the camera access modes the callers open with.
namespace MelraLin.Video.PvApi.Interop;

public enum tAccessFlags : uint
{
	eAccessMaster = 4
}
