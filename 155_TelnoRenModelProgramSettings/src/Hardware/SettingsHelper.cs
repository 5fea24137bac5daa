using System.Linq;
using MelraLin.Collect.Core.PressurePad;

namespace TelnoRen.Model.ProgramSettings.Hardware
{
    public static class SettingsHelper
    {
        /// <summary>
        /// get pad device settings. if doesn't find, returns a new instance populated with defaults and saves it to global settings
        /// </summary>
        public static PressurePadDeviceSettings GetOrSetPressurePadDeviceSettings(HardwareSettings hardwareSettings, PressurePadIdentifier pressurePadDeviceId)
        {
            // The default identifier means no device is given, so nothing is looked up or created.
            if (pressurePadDeviceId.Equals(default(PressurePadIdentifier)))
            {
                return null;
            }
            var pressurePad = hardwareSettings.PressurePad;
            // A device matches only when both its Identifier and its Type match.
            var settings = pressurePad.Devices.FirstOrDefault(x => x.DeviceId == pressurePadDeviceId.Identifier && x.DeviceType == pressurePadDeviceId.Type);
            if (settings == null)
            {
                // The new entry takes the current global Flip and Mirror, so later changes to
                // those settings do not affect devices already added.
                settings = new PressurePadDeviceSettings(pressurePadDeviceId, pressurePad.Flip, pressurePad.Mirror);
                pressurePad.Devices.Add(settings);
                // Saving happens only when an entry is added, so a plain lookup never writes to
                // disk.
                hardwareSettings.Save();
            }
            return settings;
        }
    }
}
