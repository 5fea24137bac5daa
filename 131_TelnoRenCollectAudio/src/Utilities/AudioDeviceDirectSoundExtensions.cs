using System;
using SharpDX.DirectSound;
using TelnoRen.Utilities.Audio;

namespace TelnoRen.Utilities
{
    public static class AudioDeviceDirectSoundExtensions
    {
        /// <summary>
        /// The DirectSound capture device of an audio device: the one whose driver GUID is the GUID
        /// that ends the device ID (an endpoint ID "{0.0.1.00000000}.{guid}" or a bare "{guid}"), or,
        /// when the ID ends in no GUID, the one described by the device's name. Null when no capture
        /// device matches.
        /// </summary>
        public static DeviceInformation GetDirectSoundDeviceInformation(this AudioDevice audioDevice)
        {
            if (audioDevice == null)
                throw new ArgumentNullException("audioDevice");

            var id = audioDevice.ID ?? string.Empty;
            Guid driverGuid;
            var hasGuid = Guid.TryParse(id.Substring(id.LastIndexOf('.') + 1), out driverGuid);

            foreach (var deviceInformation in DirectSoundCapture.GetDevices())
            {
                if (hasGuid
                    ? deviceInformation.DriverGuid == driverGuid
                    : string.Equals(deviceInformation.Description, audioDevice.Name, StringComparison.Ordinal))
                {
                    return deviceInformation;
                }
            }
            return null;
        }
    }
}
