/*
 * Fixed description of plate version 6: a Torbetro device, data version V2, name FP5060 and an
 * outer size of 50 by 60 by 15 cm, without sensor positions.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using TelnoRen.Collect.HardwareVersions;
using UnitsNet;

namespace MelraLin.Collect.Core.ForcePlate.Versions;
/// <summary>
/// Plate version 6, Torbetro FP5060, is 50 cm wide, 60 cm long and 15 cm high.
/// </summary>
public sealed class ForcePlateVersion06_Torbetro_500By600 : ForcePlateVersion
{
    public ForcePlateVersion06_Torbetro_500By600() : base(6, ForcePlateDataVersion.V2)
    {
        MeasurementDeviceType = ForcePlateDeviceType.Torbetro;
        MeasurementDeviceRevision = "";
        MeasurementDeviceManufacturer = "Torbetro";

        ForcePlateName = "FP5060";
        ForcePlateManufacturer = "Torbetro";

        // Width (50 cm) is the shorter side here, so Width and Length should not be read as long
        // and short sides.
        Width = Length.FromCentimeters(50);
        Length = Length.FromCentimeters(60);
        Height = Length.FromCentimeters(15);
    }
}
