using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using TelnoRen.Collect.HardwareVersions;
using UnitsNet;

namespace MelraLin.Collect.Core.ForcePlate.Versions;
/// <summary>
/// Plate version 3 uses Torbetro data version 2 and, unlike versions 1 and 2, declares no sensor
/// positions.
/// </summary>
public sealed class ForcePlateVersion03_Torbetro_980By500 : ForcePlateVersion
{
    public ForcePlateVersion03_Torbetro_980By500() : base(3, ForcePlateDataVersion.V2)
    {
        MeasurementDeviceType = ForcePlateDeviceType.Torbetro;
        // The Torbetro models set an empty device revision.
        MeasurementDeviceRevision = "";
        MeasurementDeviceManufacturer = "Torbetro";

        ForcePlateName = "TelnoRen Force Plate v3";
        ForcePlateManufacturer = "Torbetro";

        Width = Length.FromCentimeters(98);
        Length = Length.FromCentimeters(50);
        Height = Length.FromCentimeters(6);
    }
}
