/*
 * Fixed description of plate version 8: a Torbetro device, data version V2, name FP5060SC and an
 * outer size of 49.5 by 60 by 15 cm, with no sensor positions.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using TelnoRen.Collect.HardwareVersions;
using UnitsNet;

namespace MelraLin.Collect.Core.ForcePlate.Versions;
/// <summary>
/// Plate version 8, Torbetro FP5060SC, is 49.5 cm wide, 60 cm long and 15 cm high.
/// </summary>
public sealed class ForcePlateVersion08_Torbetro_495By600 : ForcePlateVersion
{
    public ForcePlateVersion08_Torbetro_495By600() : base(8, ForcePlateDataVersion.V2)
    {
        MeasurementDeviceType = ForcePlateDeviceType.Torbetro;
        MeasurementDeviceRevision = "";
        MeasurementDeviceManufacturer = "Torbetro";

        ForcePlateName = "FP5060SC";
        ForcePlateManufacturer = "Torbetro";

        Width = Length.FromCentimeters(49.5);
        // Same 60 cm length and 15 cm height as version 6; the width is 0.5 cm smaller.
        Length = Length.FromCentimeters(60);
        Height = Length.FromCentimeters(15);
    }
}
