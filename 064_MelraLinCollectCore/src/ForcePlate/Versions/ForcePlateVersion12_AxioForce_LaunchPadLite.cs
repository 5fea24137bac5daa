/*
 * Fixed description of plate version 12, the AxioForce "Launch Pad Lite", with data version V2 and
 * no sensor positions.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using TelnoRen.Collect.HardwareVersions;
using UnitsNet;

namespace MelraLin.Collect.Core.ForcePlate.Versions;
public sealed class ForcePlateVersion12_AxioForce_LaunchPadLite : ForcePlateVersion
{
    public ForcePlateVersion12_AxioForce_LaunchPadLite() : base(12, ForcePlateDataVersion.V2)
    {
        MeasurementDeviceType = ForcePlateDeviceType.AxioForce;
        MeasurementDeviceRevision = "";
        MeasurementDeviceManufacturer = "AxioForce";

        ForcePlateName = "Launch Pad Lite";
        ForcePlateManufacturer = "AxioForce";

        // At 35.052 by 40.132 cm it is shorter than the Launch Pad, but it shares the same 5.715
        // cm height.
        Width = Length.FromCentimeters(35.052);
        Length = Length.FromCentimeters(40.132);
        Height = Length.FromCentimeters(5.715);
    }
}
