// Stand-in for the PvAPI native functions (device SDK, not served): the Bayer patterns the callers name.
namespace MelraLin.Video.PvApi.Interop;

public enum tBayerPattern : uint
{
	eBayerRGGB,
	eBayerGBRG,
	eBayerGRBG,
	eBayerBGGR
}
