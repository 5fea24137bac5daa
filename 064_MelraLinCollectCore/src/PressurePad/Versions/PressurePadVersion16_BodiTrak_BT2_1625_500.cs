/*
 * Fixed description of a BodiTrak pad handled as device type T7: 16 rows by 25 columns over 730 ×
 * 470 mm. Zero margins make the whole area count as sensitive, and there is no noise filtering by
 * default.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Collect.HardwareVersions;
using UnitsNet;

namespace MelraLin.Collect.Core.PressurePad.Versions;

public sealed class PressurePadVersion16_BodiTrak_BT2_1625_500 : PressurePadVersion
{
    public PressurePadVersion16_BodiTrak_BT2_1625_500()
    {
        MeasurementDeviceType = PressurePadDeviceType.T7;
        MeasurementDeviceRevision = "1.0";
        MeasurementDeviceManufacturer = "BodiTrak";
        PressurePadNameManufacturer = "BT2-1625-500";
        // Copied from the measurement device manufacturer, so both names read "BodiTrak".
        PressurePadManufacturer = MeasurementDeviceManufacturer;
        InternalRows = 16;
        InternalColumns = 25;

        TotalArea = Length2d.FromMillimeters(730, 470);
        SensitiveAreaMargins = SIMargins.FromMillimeters(0, 0, 0, 0);
    }

    public override int Version => 16;

    public override Length2d TotalArea { get; }

    public override SIMargins SensitiveAreaMargins { get; }

    public override int InternalRows { get; }

    public override int InternalColumns { get; }

    public override PressureFilterConfig DefaultFilterConfig { get; } = new(PressureNoiseFilterConfig.None);
}
