/*
 * Describes pad version 1: a 32 by 32 grid on an 840 by 490 mm pad with a 15 mm insensitive margin
 * on each side.
 */
using TelnoRen.Common.Units;

namespace TelnoRen.Collect.HardwareVersions
{
    public class PressurePadVersion1 : PressurePadVersion
    {
        private readonly SinglePressurePadLayout _genericLayout;

        public PressurePadVersion1()
        {
            MeasurementDeviceType = PressurePadDeviceType.Tactilus;
            MeasurementDeviceRevision = "1.0";
            MeasurementDeviceManufacturer = "Sensor Products Inc.";

            PressurePadName = "SPI 32x32 850x500mm";
            PressurePadManufacturer = "Sensor Products Inc.";

            var sensitiveMargin = SIMargins.FromMillimeters(15, 15, 15, 15);
            var size = SIDistance2D.FromMillimeters(840, 490);
            // The layout splits the cropped sensitive area evenly, so each cell is that area
            // divided by 32 in each direction.
            _genericLayout = new SinglePressurePadLayout(32, 32, size, sensitiveMargin);
        }

        public override int Version
        {
            get { return 1; }
        }

        public override IPressurePadLayout GenericLayout { get { return _genericLayout; } }
    }
}
