/*
 * Hardware capabilities a license can grant, each member tagged with its flag key. Seven members
 * take values 0 to 6. Each later alias repeats one of them with the same key, so AsFlag returns
 * one key per value.
 */
namespace TelnoRen.Licensing.Core.FeatureFlags
{
    public enum FlagHardwareEnum
    {
        /// <summary>
        /// Unlike the others, this flag's description speaks of a count of cameras in a range of 0
        /// to 4, not a yes/no support question.
        /// </summary>
        [Flag("HW_VIDEO_CAMERAS", "Number of allowed cameras. (Valid range id 0-4)")]
        VideoCameras,
        [Flag("HW_SENSOR_PLATES", "Are sensor plates supported?")]
        SensorPlates,
        [Flag("HW_LIGHTING_CONTROL", "Are Lighting Control supported?")]
        LightingControl,
        [Flag("HW_QUALISYS_TRACK_MANAGER", "Are track manager supported?")]
        TrackManager,
        [Flag("HW_DUAL_PRESSURE_PLATE", "Are Dual Pressure Plate supported?")]
        DualPressurePlate,
        [Flag("HW_MOBILE_CAMERA", "Are mobile cameras supported?")]
        MobileCamera,
        [Flag("HW_MULTI_STATION", "Are multi-station setups supported?")]
        MultiStation,

        // Names the current FeatureFlags models use; each alias carries its member's key, so
        // AsFlag finds the key whichever name Enum.GetName returns.
        [Flag("HW_VIDEO_CAMERAS", "Number of allowed cameras. (Valid range id 0-4)")]
        NumberOfCameras = VideoCameras,
        [Flag("HW_SENSOR_PLATES", "Are sensor plates supported?")]
        AreSensorPlatesSupported = SensorPlates,
        [Flag("HW_LIGHTING_CONTROL", "Are Lighting Control supported?")]
        IsLightingControlSupported = LightingControl,
        /// <summary>
        /// IsTrackManSupported aliases TrackManager, whose key is HW_QUALISYS_TRACK_MANAGER, not
        /// the HW_LM_TRACKMAN key in FlagLaunchMonitorEnum.
        /// </summary>
        [Flag("HW_QUALISYS_TRACK_MANAGER", "Are track manager supported?")]
        IsTrackManSupported = TrackManager,
        [Flag("HW_DUAL_PRESSURE_PLATE", "Are Dual Pressure Plate supported?")]
        IsDualPressurePlateSupported = DualPressurePlate,
        [Flag("HW_MOBILE_CAMERA", "Are mobile cameras supported?")]
        AreMobileCamerasSupported = MobileCamera,
        [Flag("HW_MULTI_STATION", "Are multi-station setups supported?")]
        IsMultiStationSupported = MultiStation,
    };
}
