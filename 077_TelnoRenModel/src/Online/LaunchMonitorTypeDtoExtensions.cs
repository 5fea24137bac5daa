using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.ObvaNex.Dto.Enums;

namespace TelnoRen.Model.Online;

/// <summary>
/// Maps the local launch monitor type to the online one and back, by device. The two enums number
/// their members differently, so a cast would pick the wrong device. Devices the online list does
/// not name go up as None, and None comes back as Unknown.
/// </summary>
internal static class LaunchMonitorTypeDtoExtensions
{
    public static LaunchMonitorType ToDtoLaunchMonitorType(this LaunchMonitorTypeEnum type) => type switch
    {
        LaunchMonitorTypeEnum.TrackMan => LaunchMonitorType.Trackman,
        LaunchMonitorTypeEnum.GaldaRio or LaunchMonitorTypeEnum.GaldaRioNew or LaunchMonitorTypeEnum.GaldaRioX2
            or LaunchMonitorTypeEnum.GaldaRioReceiver or LaunchMonitorTypeEnum.GaldaRioMobileKit => LaunchMonitorType.Galdario,
        LaunchMonitorTypeEnum.BriteTix or LaunchMonitorTypeEnum.BriteTixKit => LaunchMonitorType.BriteTix,
        LaunchMonitorTypeEnum.Foresight or LaunchMonitorTypeEnum.ForesightGC2 or LaunchMonitorTypeEnum.ForesightGC2Usb
            or LaunchMonitorTypeEnum.ForesightGC2WindowsUsb or LaunchMonitorTypeEnum.ForesightGC3Usb => LaunchMonitorType.ForeSightUSB,
        LaunchMonitorTypeEnum.ForesightSim or LaunchMonitorTypeEnum.ForesightSimulator
            or LaunchMonitorTypeEnum.ForesightGCSim => LaunchMonitorType.ForeSightSim,
        _ => LaunchMonitorType.None
    };

    public static LaunchMonitorTypeEnum ToDomainLaunchMonitorType(this LaunchMonitorType type) => type switch
    {
        LaunchMonitorType.Trackman => LaunchMonitorTypeEnum.TrackMan,
        LaunchMonitorType.Galdario => LaunchMonitorTypeEnum.GaldaRio,
        LaunchMonitorType.BriteTix => LaunchMonitorTypeEnum.BriteTix,
        LaunchMonitorType.ForeSightUSB => LaunchMonitorTypeEnum.ForesightGC2Usb,
        LaunchMonitorType.ForeSightSim => LaunchMonitorTypeEnum.ForesightSim,
        _ => LaunchMonitorTypeEnum.Unknown
    };
}
