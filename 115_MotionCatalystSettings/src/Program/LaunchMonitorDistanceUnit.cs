namespace MotionCatalyst.Settings.Program
{
    public enum LaunchMonitorDistanceUnit
    {
        /// <summary>
        /// MeterOrCentimeter is value 0 and is the default.
        /// </summary>
        MeterOrCentimeter,
        YardOrFoot,

        // Names 110 UnitValue/FormatConfigLength uses; ToString may print an alias.
        Metric = MeterOrCentimeter,
        Us = YardOrFoot
    }
}
