using System;
using TelnoRen.Common.Units;

namespace TelnoRen.Collect.HardwareVersions
{
    /// <summary>
    /// This plate is 85 by 50 by 12 cm.
    /// </summary>
    public class ForcePlateVersion1 : ForcePlateVersion
    {
        public ForcePlateVersion1()
        {
            Version = 1;

            MeasurementDeviceType = ForcePlateDeviceType.NI9237;
            MeasurementDeviceRevision = "1.0";
            MeasurementDeviceManufacturer = "National Instruments";

            ForcePlateName = "TelnoRen Force Plate v1";
            ForcePlateManufacturer = "MelraLin AS";

            Width = SIDistance.FromCentimeters(85);
            Length = SIDistance.FromCentimeters(50);

            Height = SIDistance.FromCentimeters(12);

            // ZFL and FX are right-align with the the force plate. So they should be close
            // to the front left of the force plate. ZBR and BX should be close to the back right.
            FrontLeftZ = SIDistance2D.FromCentimeters(5, 45);
            // On this plate the right Z sensors sit at 85 cm, on the plate's right edge, unlike
            // version 2.
            FrontRightZ = SIDistance2D.FromCentimeters(85, 45);
            BackLeftZ = SIDistance2D.FromCentimeters(5, 5);
            BackRightZ = SIDistance2D.FromCentimeters(85, 5);
            
            // The X sensors sit halfway across the width, at 85 / 2 = 42.5 cm.
            FrontX = SIDistance2D.FromCentimeters(42.5, 45);
            BackX = SIDistance2D.FromCentimeters(42.5, 5);

            // This geometrically should really be center axis in all cases, but for consistency with 
            // the previous calculations keeps it roughly at 25cm. The more proper answer would be:
            // Height = 12cm
            // L(active area) = 96cm, so 96 / 2 = 48
            // c = 12 * (1 / (cos(atan(25 / 48)) -1)) = -0.55cm difference, so 50.45 if using center of active area,
            // or 49.8 if using front of plate.
            MiddleY = SIDistance2D.FromCentimeters(42.5, 25);
        }
    }
}
