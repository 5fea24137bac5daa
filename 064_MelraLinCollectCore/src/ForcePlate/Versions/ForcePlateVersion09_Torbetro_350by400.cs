/*
 * Fixed description of plate version 9: a Torbetro device, data version V2, a longer model name
 * string and an outer size of 35 by 40 by 4.26 cm, without sensor positions.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using TelnoRen.Collect.HardwareVersions;
using UnitsNet;

namespace MelraLin.Collect.Core.ForcePlate.Versions;
/// <summary>
/// Plate version 9, Torbetro FP3540D, is 35 cm wide, 40 cm long and 4.26 cm high.
/// </summary>
public sealed class ForcePlateVersion09_Torbetro_350by400 : ForcePlateVersion
{
    public ForcePlateVersion09_Torbetro_350by400() : base(9, ForcePlateDataVersion.V2)
    {
        MeasurementDeviceType = ForcePlateDeviceType.Torbetro;
        MeasurementDeviceRevision = "";
        MeasurementDeviceManufacturer = "Torbetro";

        ForcePlateName = "FP3540D-04-PT-500";
        ForcePlateManufacturer = "Torbetro";

        Width = Length.FromCentimeters(35);
        Length = Length.FromCentimeters(40);
        // At 4.26 cm this is the lowest plate among the versions shown.
        Height = Length.FromCentimeters(4.26);
    }
}
