/*
 * Metric categories with None at 0; All is pinned to 9, one past Torque (8), so it stays a
 * distinct value.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics
{
    public enum MetricCategoryEnum
    {
        None,
        Timing,        
        Force,
        Pressure,
        CenterOfPressure,
        LaunchMonitor,
        MotionCapture,
        ShaftFitting,
        Torque,
        // Every category (110 MetricDefinitionLoaderService falls back to it).
        All = 9
    }

}
