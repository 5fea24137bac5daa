using System.Collections.Generic;
using System.Linq;

namespace TelnoRen.Model.ProgramSettings.Program
{
    public static class DevicelayoutSettingExtensionMethods
    {

        /// <summary>
        /// Will check LayoutDeviceId for match and will replace the existing entry, else add.
        /// </summary>
        public static void AddOrReplace(this DeviceLayoutSetting deviceLayout, PressurePadSettings pressurePad)
        {

            // A new list is built and assigned rather than editing the existing one, so readers
            // holding the old list never see it change mid-update.
            var pads = new List<PressurePadSettings>();
            // Drops every entry with the same LayoutDeviceId, so duplicates collapse into one; the
            // replacement goes last, not in the old position.
            pads.AddRange(deviceLayout.PressurePads.Where(pad => pad.LayoutDeviceId != pressurePad.LayoutDeviceId ));
            pads.Add(pressurePad);
            deviceLayout.PressurePads = pads;
        }
        /// <summary>
        /// Will check LayoutDeviceId for match and will replace the existing entry, else add.
        /// </summary>
        public static void AddOrReplace(this DeviceLayoutSetting deviceLayout, ForcePlateSettings forcePlate)
        {

            // Same rule as for pressure pads: all matching entries removed, the new plate appended
            // at the end.
            var pads = new List<ForcePlateSettings>();
            pads.AddRange(deviceLayout.ForcePlates.Where(pad => pad.LayoutDeviceId != forcePlate.LayoutDeviceId));
            pads.Add(forcePlate);
            deviceLayout.ForcePlates = pads;
        }


    }
}
