/*
 * Describes pad version 3. It builds a dual-pad layout from 32 and 32, a 481.5 by 483 mm size, a
 * zero distance and one margin set for each board.
 */
using TelnoRen.Common.Units;

namespace TelnoRen.Collect.HardwareVersions
{
    public class PressurePadVersion3 : DualPressurePadVersion
    {
        private readonly DualPressurePadLayout _layout;

        public PressurePadVersion3()
        {
            MeasurementDeviceType = PressurePadDeviceType.BrisaVo;
            MeasurementDeviceRevision = "1.0";
            MeasurementDeviceManufacturer = "WizData Systems Inc.";

            PressurePadName = "WizData 32x64 PCB";
            PressurePadManufacturer = "WizData Systems Inc.";

            var size = SIDistance2D.FromMillimeters(481.5, 483.0);
            // The two margin sets mirror each other: 6.5 mm sits in the third position for the
            // first board and in the first position for the second, with 8 mm everywhere else.
            var sensitiveMarginFirstPCB = SIMargins.FromMillimeters(8.0, 8.0, 6.5, 8.0);
            var sensitiveMarginSecondPCB = SIMargins.FromMillimeters(6.5, 8.0, 8.0, 8.0);
            _layout = new DualPressurePadLayout(32, 32, size, SIDistance.Zero, sensitiveMarginFirstPCB, sensitiveMarginSecondPCB);
        }

        public override DualPressurePadLayout Layout
        {
            get
            {
                return _layout;
            }
        }

        public override int Version
        {
            get { return 3; }
        }
    }
}
