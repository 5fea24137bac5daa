using System;
using SlimDX.DirectSound;
using TelnoRen.Utilities.Audio;

namespace TelnoRen.Utilities.Extensions
{
    public static class AudioDeviceSlimDXExtensions
    {
        /// <summary>
        /// The DirectSound capture device of an audio device, matched as
        /// AudioDeviceDirectSoundExtensions.GetDirectSoundDeviceInformation matches it (driver GUID
        /// ending the device ID, else the device's name). Null when no capture device matches.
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
