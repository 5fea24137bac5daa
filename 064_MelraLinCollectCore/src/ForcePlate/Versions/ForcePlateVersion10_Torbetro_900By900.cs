using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using TelnoRen.Collect.HardwareVersions;
using UnitsNet;

namespace MelraLin.Collect.Core.ForcePlate.Versions;
/// <summary>
/// Version number 10 is shared with the AxioForce Launch Pad class. It uses Torbetro data version 2.
/// </summary>
public sealed class ForcePlateVersion10_Torbetro_900By900 : ForcePlateVersion
{
    public ForcePlateVersion10_Torbetro_900By900() : base(10, ForcePlateDataVersion.V2)
    {
        MeasurementDeviceType = ForcePlateDeviceType.Torbetro;
        MeasurementDeviceRevision = "";
        MeasurementDeviceManufacturer = "Torbetro";

        ForcePlateName = "FP9090";
        ForcePlateManufacturer = "Torbetro";

        Width = Length.FromCentimeters(90);
        Length = Length.FromCentimeters(90);
        Height = Length.FromCentimeters(15);
    }
}
