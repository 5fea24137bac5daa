/*
 * Fixed description of plate version 14, the AxioForce "Launch Pad XL", with data version V2 and
 * no sensor positions.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using TelnoRen.Collect.HardwareVersions;
using UnitsNet;

namespace MelraLin.Collect.Core.ForcePlate.Versions;
public sealed class ForcePlateVersion14_AxioForce_LaunchPadXL : ForcePlateVersion
{
    public ForcePlateVersion14_AxioForce_LaunchPadXL() : base(14, ForcePlateDataVersion.V2)
    {
        MeasurementDeviceType = ForcePlateDeviceType.AxioForce;
        MeasurementDeviceRevision = "";
        MeasurementDeviceManufacturer = "AxioForce";

        ForcePlateName = "Launch Pad XL";
        ForcePlateManufacturer = "AxioForce";

        // Its 60.325 cm width equals the Launch Pad's length; the length is 65.405 cm and the
        // height is the shared 5.715 cm.
        Width = Length.FromCentimeters(60.325);
        Length = Length.FromCentimeters(65.405);
        Height = Length.FromCentimeters(5.715);
    }
}
