/*
 * Fixed description of plate version 7: a Torbetro device, data version V2, name FP5250 and an
 * outer size of 49.5 by 52 by 15 cm, with no sensor positions.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using TelnoRen.Collect.HardwareVersions;
using UnitsNet;

namespace MelraLin.Collect.Core.ForcePlate.Versions;
/// <summary>
/// Plate version 7, Torbetro FP5250, is 49.5 cm wide, 52 cm long and 15 cm high.
/// </summary>
public sealed class ForcePlateVersion07_Torbetro_520By500 : ForcePlateVersion
{
    public ForcePlateVersion07_Torbetro_520By500() : base(7, ForcePlateDataVersion.V2)
    {
        MeasurementDeviceType = ForcePlateDeviceType.Torbetro;
        MeasurementDeviceRevision = "";
        MeasurementDeviceManufacturer = "Torbetro";

        ForcePlateName = "FP5250";
        ForcePlateManufacturer = "Torbetro";

        // Same 49.5 cm width and 15 cm height as version 8; only the length differs, at 52 versus
        // 60 cm.
        Width = Length.FromCentimeters(49.5);
        Length = Length.FromCentimeters(52);
        Height = Length.FromCentimeters(15);
    }
}
