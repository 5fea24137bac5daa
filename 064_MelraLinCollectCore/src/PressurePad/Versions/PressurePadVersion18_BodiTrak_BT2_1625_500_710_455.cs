/*
 * Uses the same BodiTrak T7 grid of 16 rows by 25 columns and the same name string as version 16,
 * but over a 710 × 455 mm total area, with zero margins and no noise filter by default.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Collect.HardwareVersions;
using UnitsNet;

namespace MelraLin.Collect.Core.PressurePad.Versions;

public sealed class PressurePadVersion18_BodiTrak_BT2_1625_500_710_455 : PressurePadVersion
{
    public PressurePadVersion18_BodiTrak_BT2_1625_500_710_455()
    {
        MeasurementDeviceType = PressurePadDeviceType.T7;
        MeasurementDeviceRevision = "1.0";
        MeasurementDeviceManufacturer = "BodiTrak";
        PressurePadNameManufacturer = "BT2-1625-500";
        PressurePadManufacturer = MeasurementDeviceManufacturer;
        InternalRows = 16;
        InternalColumns = 25;

        // Only this size and the version number set it apart from version 16, so the manufacturer
        // name alone cannot tell the two apart.
        TotalArea = Length2d.FromMillimeters(710, 455);
        SensitiveAreaMargins = SIMargins.FromMillimeters(0, 0, 0, 0);
    }

    public override int Version => 18;

    public override Length2d TotalArea { get; }

    public override SIMargins SensitiveAreaMargins { get; }

    public override int InternalRows { get; }

    public override int InternalColumns { get; }

    public override PressureFilterConfig DefaultFilterConfig { get; } =
        new(PressureNoiseFilterConfig.None);
}
