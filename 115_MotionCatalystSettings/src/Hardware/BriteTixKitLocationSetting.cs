namespace MotionCatalyst.Settings.Hardware
{
    public enum BriteTixKitLocationSetting
    {
        /// <summary>
        /// Net is value 0 and is the default.
        /// </summary>
        Net,
        Screen,
        Simulator,
        OutdoorRange,
        IndoorRange,
        Course,
        // The device's own placements, which the KIT receiver reads and writes one to one.
        OutdoorLeftHand,
        OutdoorRightHand,
        IndoorLeftHand,
        IndoorRightHand,
        MonitorLeftHand,
        MonitorRightHand
    }
}
