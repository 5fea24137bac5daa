/*
 * Fixed description of plate version 13, the AxioForce "Launch Pad Lite (Dual)", with data version
 * V2 and no sensor positions.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using TelnoRen.Collect.HardwareVersions;
using UnitsNet;

namespace MelraLin.Collect.Core.ForcePlate.Versions;
public sealed class ForcePlateVersion13_AxioForce_LaunchPadLite_Dual : ForcePlateVersion
{
    public ForcePlateVersion13_AxioForce_LaunchPadLite_Dual() : base(13, ForcePlateDataVersion.V2)
    {
        MeasurementDeviceType = ForcePlateDeviceType.AxioForce;
        MeasurementDeviceRevision = "";
        MeasurementDeviceManufacturer = "AxioForce";

        ForcePlateName = "Launch Pad Lite (Dual)";
        ForcePlateManufacturer = "AxioForce";

        // Dimensions match version 12 exactly; the two differ only in version number and name.
        Width = Length.FromCentimeters(35.052);
        Length = Length.FromCentimeters(40.132);
        Height = Length.FromCentimeters(5.715);
    }
}
