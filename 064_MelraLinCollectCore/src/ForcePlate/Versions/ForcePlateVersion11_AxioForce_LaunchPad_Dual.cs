/*
 * Fixed description of plate version 11: an AxioForce device, data version V2 and the name "Launch
 * Pad (Dual)".
 */
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using TelnoRen.Collect.HardwareVersions;
using UnitsNet;

namespace MelraLin.Collect.Core.ForcePlate.Versions;
public sealed class ForcePlateVersion11_AxioForce_LaunchPad_Dual : ForcePlateVersion
{
    public ForcePlateVersion11_AxioForce_LaunchPad_Dual() : base(11, ForcePlateDataVersion.V2)
    {
        MeasurementDeviceType = ForcePlateDeviceType.AxioForce;
        MeasurementDeviceRevision = "";
        MeasurementDeviceManufacturer = "AxioForce";

        ForcePlateName = "Launch Pad (Dual)";
        ForcePlateManufacturer = "AxioForce";

        // Same 34.925 by 60.325 by 5.715 cm as the single Launch Pad, version 10; only the number
        // and name differ.
        Width = Length.FromCentimeters(34.925);
        Length = Length.FromCentimeters(60.325);
        Height = Length.FromCentimeters(5.715);
    }
}
