/*
 * Fixed description of plate version 4: a Torbetro device, data version V2, name FP4060 and a 60
 * by 40 by 7.5 cm outer size, with no sensor positions.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using TelnoRen.Collect.HardwareVersions;
using UnitsNet;

namespace MelraLin.Collect.Core.ForcePlate.Versions;
/// <summary>
/// Plate version 4, Torbetro FP4060, is 60 cm wide, 40 cm long and 7.5 cm high.
/// </summary>
public sealed class ForcePlateVersion04_Torbetro_400By600 : ForcePlateVersion
{
    public ForcePlateVersion04_Torbetro_400By600() : base(4, ForcePlateDataVersion.V2)
    {
        MeasurementDeviceType = ForcePlateDeviceType.Torbetro;
        // Left empty, like each Torbetro and AxioForce version shown, unlike the "1.0" used by
        // versions 1 and 2.
        MeasurementDeviceRevision = "";
        MeasurementDeviceManufacturer = "Torbetro";

        ForcePlateName = "FP4060";
        ForcePlateManufacturer = "Torbetro";

        Width = Length.FromCentimeters(60);
        Length = Length.FromCentimeters(40);
        Height = Length.FromCentimeters(7.5);
    }
}
