// Stand-in for the PvAPI native functions (Allied Vision PvAPI.dll, device SDK, not served): the Bayer patterns the callers name.
namespace TelnoRen.Video.Prosilica.GigE.Interop
{
    public enum tBayerPattern : uint
    {
        eBayerRGGB,
        eBayerGBRG,
        eBayerGRBG,
        eBayerBGGR
    }
}
