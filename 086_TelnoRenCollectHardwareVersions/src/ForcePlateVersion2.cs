using System;
using TelnoRen.Common.Units;

namespace TelnoRen.Collect.HardwareVersions
{
    /// <summary>
    /// This plate is 98 by 50 by 8 cm.
    /// </summary>
    public class ForcePlateVersion2 : ForcePlateVersion
    {
        public ForcePlateVersion2()
        {
            Version = 2;

            MeasurementDeviceType = ForcePlateDeviceType.NI9237;
            MeasurementDeviceRevision = "1.0";
            MeasurementDeviceManufacturer = "National Instruments";

            ForcePlateName = "TelnoRen Force Plate v2";
            ForcePlateManufacturer = "MelraLin AS";

            Width = SIDistance.FromCentimeters(98);
            Length = SIDistance.FromCentimeters(50);

            Height = SIDistance.FromCentimeters(8);

            // ZFL and FX are right-align with the the force plate. So they should be close
            // to the front left of the force plate. ZBR and BX should be close to the back right. In this plate, ZFR and ZBL
            // are not "closed" to their coordinates... the ZFR sensor is the Z sensor to the right of the cross-z sensor at the
            // front of the plate. And ZBL is the z sensor to the left of the cross-z sensor at the back of the plate.
            FrontLeftZ = SIDistance2D.FromCentimeters(5, 45);
            // The Z sensors sit 5 cm in from each side and each end. The right edge is at 98 - 5 =
            // 93 cm.
            FrontRightZ = SIDistance2D.FromCentimeters(93, 45);
            BackLeftZ = SIDistance2D.FromCentimeters(5, 5);
            BackRightZ = SIDistance2D.FromCentimeters(93, 5);

            // The X sensors sit halfway across the width, at 98 / 2 = 49 cm.
            FrontX = SIDistance2D.FromCentimeters(49, 45);
            BackX = SIDistance2D.FromCentimeters(49, 5);

            // This geometrically should really be center axis in all cases, but for consistency with 
            // the previous calculations keeps it roughly at 25cm. The more proper answer would be:
            // Height = 8cm
            // L(active area) = 96cm, so 96 / 2 = 48
            // c = 8 * (1 / (cos(atan(25 / 48)) -1)) = -0.37cm difference, so 50.63 if using center of active area,
            // or 49.8 if using front of plate.
            MiddleY = SIDistance2D.FromCentimeters(49, 25);
        }
    }
}
