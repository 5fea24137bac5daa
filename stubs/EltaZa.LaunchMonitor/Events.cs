// Stand-in for the EltaZa launch-monitor SDK: the event data a device raises.
using System;

namespace EltaZa.LaunchMonitor
{
    public sealed class ShotEventArgs : EventArgs
    {
        public Shot Shot { get; set; }

        public ShotType Type { get; set; }
    }

    public sealed class StateChangedEventArgs : EventArgs
    {
        public State State { get; set; }
    }

    public sealed class ConfigurationChangedEventArgs : EventArgs
    {
        public ConfigurationId Id { get; set; }

        public object Value { get; set; }
    }

    public sealed class BatteryStateChangedEventArgs : EventArgs
    {
        public BatteryState BatteryState { get; set; }
    }

    public sealed class BatteryState
    {
        public int Level { get; set; }

        public bool IsCharging { get; set; }

        public BatteryStatus Status { get; set; }
    }

    public sealed class PointCloudAvailableEventArgs : EventArgs
    {
        public string ShotId { get; set; }
    }

    /// <summary>
    /// Thrown when the vendor's service refuses the sign-in.
    /// </summary>
    public class NotAuthorizedException : Exception
    {
        public NotAuthorizedException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
