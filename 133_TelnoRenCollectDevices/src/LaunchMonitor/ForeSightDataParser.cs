/*
 * Implements the launch monitor parser interface, but every method returns null and never reads
 * its message. A caller using this parser gets no sensor state, tracker state, launch, landing,
 * stroke data or stroke conditions from any input.
 */
using System.Xml.Serialization;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Collect.Interfaces.Structures;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Math;

namespace TelnoRen.Collect.Devices.LaunchMonitor
{
    public class ForeSightDataParser : ILaunchMonitorDataParser
    {
        public SensorState ParseSensorState(string message)
        {
            return null;
        }

        public TrackerState ParseTrackerState(string message)
        {
            return null;
        }

        public LaunchData ParseLaunchData(string message)
        {
            return null;
        }

        public LandingData ParseLandingData(string message)
        {
            return null;
        }

        public StrokeData ParseStrokeData(string message)
        {
            return null;
        }

        public StrokeConditions ParseStrokeConditions(string message)
        {
            return null;
        }
    }
}
