/*
 * Fixed description of force plate version 1: an NI9237 measurement device, data version V1, an
 * outer size of 98 by 50 by 8 cm, and sensor positions given as centimetre offsets from the plate
 * centre.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Collect.HardwareVersions;
using UnitsNet;

namespace MelraLin.Collect.Core.ForcePlate.Versions;
public sealed class ForcePlateVersion01_MelraLin_850By500 : ForcePlateVersion, IForcePlateVersion1Or2
{
    public ForcePlateVersion01_MelraLin_850By500() : base(1, ForcePlateDataVersion.V1)
    {
        MeasurementDeviceType = ForcePlateDeviceType.NI9237;
        MeasurementDeviceRevision = "1.0";
        MeasurementDeviceManufacturer = "National Instruments";

        ForcePlateName = "TelnoRen Force Plate v1";
        ForcePlateManufacturer = "MelraLin AS";


        Width = Length.FromCentimeters(98);
        Length = Length.FromCentimeters(50);
        Height = Length.FromCentimeters(8);
        // Corners sit at ±44 cm on the first axis and ±20 cm on the second; left takes the
        // positive first value and front takes the positive second value.
        FrontLeftZ = Length2d.FromCentimeters(44, 20);
        FrontRightZ = Length2d.FromCentimeters(-44, 20);
        BackLeftZ = Length2d.FromCentimeters(44, -20);
        BackRightZ = Length2d.FromCentimeters(-44, -20);
        // FrontX and BackX lie on the first-axis centre line, and MiddleY is the centre itself.
        FrontX = Length2d.FromCentimeters(0, 20);
        BackX = Length2d.FromCentimeters(0, -20);
        MiddleY = Length2d.Zero;
    }

    public Length2d FrontLeftZ { get; }
    public Length2d FrontRightZ { get; }
    public Length2d BackLeftZ { get; }
    public Length2d BackRightZ { get; }
    public Length2d FrontX { get; }
    public Length2d BackX { get; }
    public Length2d MiddleY { get; }
    
}
