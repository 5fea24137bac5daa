namespace MotionCatalyst.Settings.Program
{
    public enum LaunchMonitorSpeedUnit
    {
        /// <summary>
        /// KilometerPerHour is value 0 and is the default.
        /// </summary>
        KilometerPerHour,
        MilePerHour
    }
}
