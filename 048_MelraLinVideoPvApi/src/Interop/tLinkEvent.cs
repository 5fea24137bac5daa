// Stand-in for the PvAPI native functions (device SDK, not served): the link events the callers register for.
namespace MelraLin.Video.PvApi.Interop;

public enum tLinkEvent : uint
{
	eLinkAdd = 1,
	eLinkRemove
}
