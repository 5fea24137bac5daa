/*
 * Describes force plate version 2. It matches version 1 in device, data version and outer size,
 * but derives its sensor positions from the plate edges rather than writing them out.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Collect.HardwareVersions;
using UnitsNet;

namespace MelraLin.Collect.Core.ForcePlate.Versions;
public sealed class ForcePlateVersion02_MelraLin_980By500 : ForcePlateVersion, IForcePlateVersion1Or2
{
    public ForcePlateVersion02_MelraLin_980By500() : base(2, 
        ForcePlateDataVersion.V1)
    {
        MeasurementDeviceType = ForcePlateDeviceType.NI9237;
        MeasurementDeviceRevision = "1.0";
        MeasurementDeviceManufacturer = "National Instruments";

        ForcePlateName = "TelnoRen Force Plate v2";
        ForcePlateManufacturer = "MelraLin AS";


        var width = Length.FromCentimeters(98);
        var length = Length.FromCentimeters(50);
        // Each sensor sits this far inside the edge it is measured from.
        var forceSensorIndent = Length.FromCentimeters(5);

        var sensorX = Length.FromCentimeters(49);
        var sensorMinusX = Length.FromCentimeters(-49);
        // The signs here are reversed from the X pair: sensorZ is the negative edge and
        // sensorMinusZ the positive one.
        var sensorZ = Length.FromCentimeters(-25);
        var sensorMinusZ = Length.FromCentimeters(25);

        // Moving each edge 5 cm toward zero gives x = 44, z = 20, mx = -44 and mz = -20 cm, the
        // same offsets version 1 sets directly.
        var x = sensorX - forceSensorIndent;
        var z = sensorMinusZ - forceSensorIndent;
        var mx = sensorMinusX + forceSensorIndent;
        var mz = sensorZ + forceSensorIndent;

        Width = width;
        Length = length;
        Height = Length.FromCentimeters(8);
        FrontLeftZ = new Length2d(x, z);
        FrontRightZ = new Length2d(mx, z);
        BackLeftZ = new Length2d(x, mz);
        BackRightZ = new Length2d(mx, mz);
        FrontX = new Length2d( Length.Zero, z);
        BackX = new Length2d(Length.Zero, mz);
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
