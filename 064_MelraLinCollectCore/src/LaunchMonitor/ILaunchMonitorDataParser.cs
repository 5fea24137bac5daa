/*
 * Turns launch monitor text messages into sensor, tracker, launch, stroke and stroke-condition
 * values, with one method for each kind.
 */
namespace MelraLin.Collect.Core.LaunchMonitor {
    public interface ILaunchMonitorDataParser {
        SensorState ParseSensorState(string message);
        TrackerState ParseTrackerState(string message);
        LaunchData ParseLaunchData(string message);
        StrokeData ParseStrokeData(string message);
        StrokeConditions ParseStrokeConditions(string message);
    }
}
