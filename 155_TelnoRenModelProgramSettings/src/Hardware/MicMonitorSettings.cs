/*
 * Holds the microphone monitor settings: an on/off flag, a trigger level that defaults to 25000
 * out of a maximum of 32767, and the capture device, kept only as its driver Guid.
 */
using System;
using System.Xml.Serialization;
using Microsoft.DirectX.DirectSound;

namespace TelnoRen.Model.ProgramSettings.Hardware
{
    public class MicMonitorSettings
    {
        public MicMonitorSettings()
        {
            IsEnabled = true;
            DriverGuid = Guid.Empty;
            TriggerValue = DefaultTriggerValue;
        }

        public int TriggerValue { get; set; }

        public int DefaultTriggerValue
        {
            get { return 25000; }
        }

        public bool IsEnabled { get; set; }

        public Guid DriverGuid { get; set; }

        public int MaxValue
        {
            get { return 32767; }
        }

        [XmlIgnore]
        public DeviceInformation? Device
        {
            get
            {
                // Searches the current capture devices on every read and returns null if none has
                // the stored Guid.
                foreach (DeviceInformation source in new CaptureDevicesCollection())
                    if (source.DriverGuid == DriverGuid)
                        return source;
                return null;
            }
            set
            {
                // Setting null leaves the stored Guid unchanged.
                if (value.HasValue)
                    DriverGuid = value.Value.DriverGuid;
            }
        }
    }
}
