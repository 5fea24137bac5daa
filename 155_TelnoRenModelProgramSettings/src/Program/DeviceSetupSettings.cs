/*
 * Holds a device setup's force-plate and pressure-pad lists plus its identifier. Extension methods
 * insert one device setting and drop any existing entries that share its LayoutDeviceId. Each
 * insert builds and assigns a new list, so the previous list object stays unchanged and the new
 * entry always ends up last.
 */
using TelnoRen.Model.ProgramSettings.Hardware;
using System.Collections.Generic;
using System.Linq;

namespace TelnoRen.Model.ProgramSettings.Program
{
    public class DeviceSetupSettings : SettingsFile<DeviceSetupSettings>
    {
        public DeviceSetupSettings()
        {
            ForcePlates = new List<ForcePlateSettings>();
            PressurePads = new List<PressurePadSettings>();
        }
        public List<ForcePlateSettings> ForcePlates { get; set; }
        public System.Guid DeviceSetupId { get; set; }
        public List<PressurePadSettings> PressurePads { get; set; }
    }

    public static class DeviceSetupSettingsExtensionMethods
    {
        public static void AddOrReplace(this DeviceSetupSettings deviceSetup, PressurePadSettings pressurePad)
        {
            var pressurePads = new List<PressurePadSettings>();
            // Keeps every pad whose LayoutDeviceId differs, so all entries with the matching id
            // are removed, not only the first.
            pressurePads.AddRange(deviceSetup.PressurePads.Where(pad => pad.LayoutDeviceId != pressurePad.LayoutDeviceId));
            pressurePads.Add(pressurePad);
            deviceSetup.PressurePads = pressurePads;
        }

        public static void AddOrReplace(this DeviceSetupSettings deviceSetup, ForcePlateSettings forcePlate)
        {
            var forcePlates = new List<ForcePlateSettings>();
            // Same rule for force plates: ids [A, B, A] with a new A give [B, new A].
            forcePlates.AddRange(deviceSetup.ForcePlates.Where(pad => pad.LayoutDeviceId != forcePlate.LayoutDeviceId));
            forcePlates.Add(forcePlate);
            deviceSetup.ForcePlates = forcePlates;
        }
    }
}
