namespace MotionCatalyst.Settings.Program
{
    public enum LaunchMonitorDistanceUnit
    {
        /// <summary>
        /// MeterOrCentimeter is value 0 and is the default.
        /// </summary>
        MeterOrCentimeter,
        YardOrFoot
    }
}
