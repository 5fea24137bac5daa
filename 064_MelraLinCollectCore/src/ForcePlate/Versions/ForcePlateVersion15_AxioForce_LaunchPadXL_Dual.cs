/*
 * Fixed description of plate version 15, the AxioForce "Launch Pad XL (Dual)", with data version
 * V2 and no sensor positions.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using TelnoRen.Collect.HardwareVersions;
using UnitsNet;

namespace MelraLin.Collect.Core.ForcePlate.Versions;
public sealed class ForcePlateVersion15_AxioForce_LaunchPadXL_Dual : ForcePlateVersion
{
    public ForcePlateVersion15_AxioForce_LaunchPadXL_Dual() : base(15, ForcePlateDataVersion.V2)
    {
        MeasurementDeviceType = ForcePlateDeviceType.AxioForce;
        MeasurementDeviceRevision = "";
        MeasurementDeviceManufacturer = "AxioForce";

        ForcePlateName = "Launch Pad XL (Dual)";
        ForcePlateManufacturer = "AxioForce";

        // Sizes repeat version 14, so only the version number and name tell the single and dual XL
        // apart.
        Width = Length.FromCentimeters(60.325);
        Length = Length.FromCentimeters(65.405);
        Height = Length.FromCentimeters(5.715);
    }
}
