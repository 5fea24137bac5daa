/*
 * Fixed description of plate version 5: a Torbetro device, data version V2, name FP6090 and an
 * outer size of 90 by 60 by 15 cm; no sensor positions are set.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using TelnoRen.Collect.HardwareVersions;
using UnitsNet;

namespace MelraLin.Collect.Core.ForcePlate.Versions;
/// <summary>
/// Plate version 5, Torbetro FP6090, is 90 cm wide, 60 cm long and 15 cm high.
/// </summary>
public sealed class ForcePlateVersion05_Torbetro_600By900 : ForcePlateVersion
{
    /// <summary>
    /// Passes version 5 and data version V2 up to ForcePlateVersion before the body fills in the
    /// rest.
    /// </summary>
    public ForcePlateVersion05_Torbetro_600By900() : base(5, ForcePlateDataVersion.V2)
    {
        MeasurementDeviceType = ForcePlateDeviceType.Torbetro;
        MeasurementDeviceRevision = "";
        MeasurementDeviceManufacturer = "Torbetro";

        ForcePlateName = "FP6090";
        ForcePlateManufacturer = "Torbetro";

        Width = Length.FromCentimeters(90);
        Length = Length.FromCentimeters(60);
        Height = Length.FromCentimeters(15);
    }
}
