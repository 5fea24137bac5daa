/*
 * Describes pad version 5, a single layout of 40 rows and 72 columns on a 1024 by 558 mm pad with
 * a different margin on each side.
 */
using TelnoRen.Common.Units;

namespace TelnoRen.Collect.HardwareVersions
{
    public class PressurePadVersion5 : PressurePadVersion
    {
        private readonly SinglePressurePadLayout _genericLayout;

        public PressurePadVersion5()
        {
            MeasurementDeviceType = PressurePadDeviceType.Zebris;
            MeasurementDeviceRevision = "1.0";
            MeasurementDeviceManufacturer = "Zebris Medical GmbH";

            PressurePadName = "zebris FDM-GP";
            // Copies the device manufacturer set a few lines above, so this assignment has to come
            // after that one.
            PressurePadManufacturer = MeasurementDeviceManufacturer;

            var size = SIDistance2D.FromMillimeters(1024.0, 558.0);
            var sensitiveMargin = SIMargins.FromMillimeters(15, 20, 10, 30);
            _genericLayout = new SinglePressurePadLayout(40, 72, size, sensitiveMargin);
        }

        public override int Version
        {
            get { return 5; }
        }

        public override IPressurePadLayout GenericLayout
        {
            get { return _genericLayout; }
        }
    }
}
