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
        Course
    }
}
