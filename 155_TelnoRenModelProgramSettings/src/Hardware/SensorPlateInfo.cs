/*
 * Identifies one sensor plate by its device ID string and its plate version.
 */
using MelraLin.Collect.Core.PressurePad;

namespace TelnoRen.Model.ProgramSettings.Hardware
{
    public class SensorPlateInfo
    {
        public string DeviceId { get; set; }
        public int SensorPlateVersion { get; set; }

        public SensorPlateInfo()
        {
        }

        public SensorPlateInfo(int sensorPlateVersion, string deviceId)
        {
            SensorPlateVersion = sensorPlateVersion;
            DeviceId = deviceId;
        }

        /// <summary>
        /// Stores only the identifier's Identifier string, and the identifier object itself is not
        /// kept.
        /// </summary>
        public SensorPlateInfo(int sensorPlateVersion, PressurePadIdentifier pressurePadIdentifier)
        {
            SensorPlateVersion = sensorPlateVersion;
            DeviceId = pressurePadIdentifier.Identifier;
        }
    }
}
