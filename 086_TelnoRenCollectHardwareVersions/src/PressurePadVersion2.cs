using TelnoRen.Common.Units;

namespace TelnoRen.Collect.HardwareVersions
{
    /// <summary>
    /// This version differs from version 1 only in its device type, device maker and revision.
    /// </summary>
    public class PressurePadVersion2 : PressurePadVersion
    {
        private readonly SinglePressurePadLayout _genericLayout;

        public PressurePadVersion2()
        {
            // The BrisaVo device type is kept so that version 1 pads continue to be supported.
            MeasurementDeviceType = PressurePadDeviceType.BrisaVo; //This should be PressurePadDeviceType.BrisaVoPerformance, however to support legacy pressure pads of version one, PressurePadDeviceType.BrisaVo must be used
            MeasurementDeviceRevision = "1.1";
            MeasurementDeviceManufacturer = "WizData Systems Inc.";

            PressurePadName = "SPI 32x32 850x500mm";
            PressurePadManufacturer = "Sensor Products Inc.";

            var sensitiveMargin = SIMargins.FromMillimeters(15, 15, 15, 15);
            // The pad is 840 by 490 mm. After the 15 mm margins, the sensitive area is 810 by 460
            // mm.
            var size = SIDistance2D.FromMillimeters(840, 490);
            _genericLayout = new SinglePressurePadLayout(32, 32, size, sensitiveMargin);
        }

        public override int Version
        {
            get { return 2; }
        }

        public override IPressurePadLayout GenericLayout { get { return _genericLayout; } }
    }
}
