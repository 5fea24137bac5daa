using TelnoRen.Collect.Interfaces;
using TelnoRen.Collect.Interfaces.Structures;

namespace TelnoRen.Collect.LaunchMonitor
{
    /// <summary>
    /// ILaunchMonitorDataParser knows how to parse SensorState, TrackerState and StrokeData
    /// </summary>
    public interface ILaunchMonitorDataParser
    {
        /// <summary>
        /// Parses a SensorState from a message
        /// </summary>
        /// <returns>The sensor state.</returns>
        /// <param name="message">Message.</param>
        SensorState ParseSensorState (string message);

        /// <summary>
        /// Parses a TrackerState from a message
        /// </summary>
        /// <returns>The tracker state.</returns>
        /// <param name="message">Message.</param>
        TrackerState ParseTrackerState (string message);

        /// <summary>
        /// Parses StrokeData from a message
        /// </summary>
        /// <returns>The stroke data.</returns>
        /// <param name="message">Message.</param>
        StrokeData ParseStrokeData (string message);
    }
}
