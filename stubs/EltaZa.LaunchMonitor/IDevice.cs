// Stand-in for the EltaZa launch-monitor SDK: one launch monitor as the SDK exposes it (no
// implementation here, since the stand-in finds no device).
using System;
using System.Threading.Tasks;

namespace EltaZa.LaunchMonitor
{
    public interface IDevice
    {
        string Id { get; }

        State State { get; }

        DeviceInformation DeviceInformation { get; }

        event EventHandler<ShotEventArgs> ShotEvent;

        event EventHandler<StateChangedEventArgs> StateChangedEvent;

        event EventHandler<ConfigurationChangedEventArgs> ConfigurationChangedEvent;

        event EventHandler<BatteryStateChangedEventArgs> BatteryStateChanged;

        event EventHandler<PointCloudAvailableEventArgs> PointCloudAvailableEvent;

        Task Connect(bool autoReconnect, bool enableFailOver);

        Task Disconnect();

        Task Arm();

        Task SetPowerState(PowerState powerState);

        Task<object> GetConfiguration(ConfigurationId id);

        Task SetConfiguration(ConfigurationId id, object value);

        Task<PointCloud> GetPointCloud(string shotId);
    }

    public sealed class DeviceInformation
    {
        public string SerialNumber { get; set; }

        public string ModelNumber { get; set; }

        public string FirmwareVersion { get; set; }

        public string SoftwareVersion { get; set; }

        public string RadarVersion { get; set; }
    }
}
