/*
 * Frame grabber interfaces. Two members carry an explicit HalconInterfaceName; _1394IIDC needs its
 * underscore because an identifier cannot start with a digit.
 */
namespace MelraLin.Video.Halcon;

public enum HFrameGrabberInterfaceType
{
    [HalconInterfaceName(Name = "1394IIDC")]
    _1394IIDC,
    DirectFile,
    DirectShow,
    File,
    GeniCamTL,
    [HalconInterfaceName(Name = "GigEVision")]
    GigEVision,
    MatroxVisionAcquire,
    MILLite,
    OpenNI,
    pylon,
    uEye,
    USB3Vision
}
