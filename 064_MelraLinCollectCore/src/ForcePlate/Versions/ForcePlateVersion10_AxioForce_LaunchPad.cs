using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using TelnoRen.Collect.HardwareVersions;
using UnitsNet;

namespace MelraLin.Collect.Core.ForcePlate.Versions;
/// <summary>
/// Version number 10 is also passed by the Torbetro 900 by 900 class, so this number alone does not
/// tell the two models apart.
/// </summary>
public sealed class ForcePlateVersion10_AxioForce_LaunchPad : ForcePlateVersion
{
    public ForcePlateVersion10_AxioForce_LaunchPad() : base(10, ForcePlateDataVersion.V2)
    {
        MeasurementDeviceType = ForcePlateDeviceType.AxioForce;
        MeasurementDeviceRevision = "";
        MeasurementDeviceManufacturer = "AxioForce";

        ForcePlateName = "Launch Pad";
        ForcePlateManufacturer = "AxioForce";

        // The sizes are inch values converted exactly to centimetres: 13.75, 23.75 and 2.25
        // inches.
        Width = Length.FromCentimeters(34.925);
        Length = Length.FromCentimeters(60.325);
        Height = Length.FromCentimeters(5.715);
    }
}
