namespace MotionCatalyst.Settings.Program
{
    public enum LaunchMonitorSpeedUnit
    {
        /// <summary>
        /// KilometerPerHour is value 0 and is the default.
        /// </summary>
        KilometerPerHour,
        MilePerHour,

        // Names 110 UnitValue/FormatConfigSpeed uses; ToString may print an alias.
        Metric = KilometerPerHour,
        Us = MilePerHour
    }
}
